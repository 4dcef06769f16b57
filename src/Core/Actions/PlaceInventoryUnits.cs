/*
 * Defines a trigger action that asks the application's inventory manager to place inventory units
 * up to a maximum might, plus a loader that stores that limit as a serializer attribute.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class PlaceInventoryUnit : Action
    {
        public int MaxMight { get; set; }

        /// <summary>
        /// Uses the global GameApplication.Instance and ignores the event context.
        /// </summary>
        public override void Execute(IEventContext e)
        {
            GameApplication.Instance.InventoryManager.PlaceInventoryUnits(MaxMight);
        }

        public override string ToString()
        {
            return string.Format("Place units with a maximum might of {0}", MaxMight);
        }
    }

    public class PlaceInventoryUnitActionLoader : ILoader<Action>
    {
        /// <summary>
        /// Matches on type PlaceInventoryUnits; a missing maxmight attribute loads as 0.
        /// </summary>
        public Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") != "PlaceInventoryUnits")
                return null;

            var action = new PlaceInventoryUnit();
            action.MaxMight = serializer.GetAttribute("maxmight", 0);
            return action;
        }

        public bool Save(Action item, IGraphSerializer serializer)
        {
            var action = item as PlaceInventoryUnit;

            if (action != null)
            {
                serializer.SetAttribute("type", "PlaceInventoryUnits");
                serializer.SetAttribute("maxmight", action.MaxMight);
                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new PlaceInventoryUnit();
        }

        /// <summary>
        /// Differs from the type key PlaceInventoryUnits that Load and Save match on.
        /// </summary>
        public string Name
        {
            get { return "Place Inventory Units"; }
        }
    }
}
