using System;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class AddVariableActionLoader : ILoader<Triggers.Action>
    {
        /// <summary>
        /// Load a AddVariable action.
        /// </summary>
        /// <param name="serializer">The enriched xml representing the action.</param>
        /// <returns>An AddVariable action or null if this entry does not fit.</returns>
        public Triggers.Action Load(IGraphSerializer serializer)
        {
            // Null tells the caller this entry is of another action type.
            string type = serializer.GetAttribute("type", "");
            if (type == "AddVariable")
            {
                // A missing value attribute defaults to 1, and a missing variable name to an empty
                // string.
                return new AddVariable
                {
                    VariableName = serializer.GetAttribute("variable", ""),
                    Value = serializer.GetAttribute("value", 1)
                };
            }

            return null;
        }

        /// <summary>
        /// Save a AddVariable action.
        /// </summary>
        /// <param name="item">The action to save.</param>
        /// <param name="serializer">The IGraphSerializer.</param>
        /// <returns>True if the data could be saved.</returns>
        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            AddVariable addAction = item as AddVariable;
            if (addAction != null)
            {
                // These keys must match the ones Load reads for the action to round-trip.
                serializer.SetAttribute("type", "AddVariable");
                serializer.SetAttribute("variable", addAction.VariableName);
                serializer.SetAttribute("value", addAction.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a new AddVariable Action for the designer.
        /// </summary>
        /// <returns>A new AddVariable action.</returns>
        public Triggers.Action CreateNew()
        {
            return new AddVariable();
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        public string Name
        {
            // Display name only. The stored type key is "AddVariable", without a space.
            get { return "Add Variable"; }
        }
    }
}
