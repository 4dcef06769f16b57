/*
 * Loads and saves TurnStartedTriggerEvent instances on a trigger node. Load only handles nodes
 * whose "type" attribute is "TurnStarted" and returns null for any other type. Team and Round
 * default to -1 when absent. Save writes each of them only when it is not -1, so -1 means "not
 * set" and survives a save/load round trip.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    class TurnStartedEventLoader : ILoader<TriggerEvent>
    {
        #region Implementation of ILoader<TriggerEvent>

        public TriggerEvent Load(IGraphSerializer triggerNode)
        {
            // A node with no "type" attribute compares as an empty string and is rejected here.
            if(triggerNode.GetAttribute("type", "") != "TurnStarted")
            {
                return null;
            }

            return new TurnStartedTriggerEvent()
            {
                Team = triggerNode.GetAttribute("team", -1),
                Round = triggerNode.GetAttribute("round", -1),
            };
        }

        /// <summary>
        /// For any event that is not a TurnStartedTriggerEvent, returns false and leaves the node
        /// untouched.
        /// </summary>
        public bool Save(TriggerEvent triggerEvent, IGraphSerializer triggerNode)
        {
            var turnStartedEvent = triggerEvent as TurnStartedTriggerEvent;
            if (turnStartedEvent != null)
            {
                triggerNode.SetAttribute("type", "TurnStarted");
                // Skipping -1 keeps unset values off the node; Load restores them as -1 through
                // the same default.
                if (turnStartedEvent.Team != -1)
                {
                    triggerNode.SetAttribute("team", turnStartedEvent.Team);
                }
                if (turnStartedEvent.Round != -1)
                {
                    triggerNode.SetAttribute("round", turnStartedEvent.Round);
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// A new event keeps whatever defaults TurnStartedTriggerEvent gives Team and Round, not
        /// necessarily the -1 that Load uses.
        /// </summary>
        public TriggerEvent CreateNew()
        {
            return new TurnStartedTriggerEvent();
        }

        public string Name
        {
            get
            {
                return "Turn Started";
            }
        }

        #endregion
    }
}
