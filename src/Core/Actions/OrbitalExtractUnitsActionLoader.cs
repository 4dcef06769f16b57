/*
 * Reads and writes OrbitalExtractUnits actions through a graph serializer, recognised by their
 * "type" attribute, with an optional "unitFilter" child node holding the unit filter.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Resources;
using System.Linq;
using GalsaNia.BW.Game.Core.Units.Filter;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class OrbitalExtractUnitsActionLoader : ILoader<Action>
    {
        public Action Load(IGraphSerializer serializer)
        {
            // A missing type attribute defaults to an empty string, which fails this comparison,
            // so null is returned.
            if (serializer.GetAttribute("type", "") == "OrbitalExtractUnits")
            {
                var action = new OrbitalExtractUnits();

                var uf = serializer.GetChildNode("unitFilter");
                // Without a unitFilter child the action keeps a null filter, so Execute falls back
                // to the event's single unit.
                if (uf != null)
                {
                    action.UnitFilter = FilterFactory.CreateUnitFilter(uf);
                }

                return action;
            }

            return null;
        }

        public bool Save(Action item, IGraphSerializer serializer)
        {
            OrbitalExtractUnits s = item as OrbitalExtractUnits;
            if (s != null)
            {
                serializer.SetAttribute("type", "OrbitalExtractUnits");

                // The child node is always created, but it is filled only when the action has a
                // filter.
                var uf = serializer.CreateChildNode("unitFilter");

                if(s.UnitFilter != null) FilterFactory.SaveIUnitFilter(uf, s.UnitFilter);

                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new OrbitalExtractUnits();
        }

        public string Name
        {
            get
            {
                return "Extract a group of Units from the Orbit!";
            }
        }
    }
}
