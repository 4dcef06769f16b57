/*
 * Maps ResetDialogAction to a node whose "type" attribute is "ResetDialog" and whose "dialogname"
 * attribute holds the dialog name. Load rejects nodes of other types by returning null. Save
 * rejects other action classes by returning false. Save writes the same keys that Load reads, so a
 * saved action loads back with the same name.
 */
using System;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    internal class ResetDialogActionLoader : ILoader<Triggers.Action>
    {
        #region Constants and Fields

        /// <summary>
        /// Key used to store the variable name in the xml
        /// </summary>
        private const string KeyDialogName = "dialogname";

        /// <summary>
        /// Action type
        /// </summary>
        private const string ValueType = "ResetDialog";

        /// <summary>
        /// Key used to store the variable type in the xml
        /// </summary>
        private const string KeyType = "type";

        #endregion

        #region Public Methods and Operators

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            // A node with no type attribute at all is rejected as well, since the default cannot
            // match ValueType.
            if (serializer.GetAttribute(KeyType, string.Empty) != ValueType)
            {
                return null;
            }

            // A missing dialogname attribute gives an empty name rather than null.
            return new ResetDialogAction { DialogName = serializer.GetAttribute(KeyDialogName, string.Empty) };
        }

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            var dlgAction = item as ResetDialogAction;
            if (dlgAction == null)
            {
                return false;
            }

            serializer.SetAttribute(KeyType, ValueType);
            serializer.SetAttribute(KeyDialogName, dlgAction.DialogName);

            return true;
        }

        public Triggers.Action CreateNew()
        {
            return new ResetDialogAction();
        }

        public string Name
        {
            get { return "Reset Dialog"; }
        }

        #endregion
    }
}
