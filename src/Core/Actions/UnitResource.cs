/*
 * Trigger action that changes the amount of one named resource on the event's unit. It then runs a
 * RemoveMapObject action in the same context, but only if RemoveOnExecute is set and the change
 * call returns a positive value. Units without a resource store are left unchanged.
 */
using System;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class UnitResource : Triggers.Action
    {
        public String ResourceType
        {
            get;
            set;
        }

        public int Amount
        {
            get;
            set;
        }

        public bool RemoveOnExecute
        {
            get;
            set;
        }

        public override void Execute(IEventContext context)
        {
            // Expects the context to supply the unit under the key "unit".
            var unit = context.GetValue<Unit>("unit");
            // The amount is applied first; the map object is removed only when RemoveOnExecute is
            // set.
            if (unit.Resources != null && unit.Resources.ChangeAmount(ResourceType, Amount) > 0 && RemoveOnExecute)
            {
                // The removal action receives the incoming context unchanged.
                var removeMapObjectAction = new RemoveMapObject();
                removeMapObjectAction.Execute(context);
            }
        }

        public override string ToString()
        {
            return String.Format("Change Amount of {0} to {1}", ResourceType, Amount);
        }
    }
}
