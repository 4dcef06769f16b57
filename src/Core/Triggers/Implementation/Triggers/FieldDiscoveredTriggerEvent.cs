/*
 * Fires when the map reports that the configured team has discovered a field that is in the set of
 * valid hexes. It subscribes to the map's global FieldDiscovered event on registration and
 * detaches on unregistration. The field and the team are passed on as event context.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
     using System.Collections.Generic;
    using System.Linq;
    using GalsaNia.BW.Game.Core.Layers;
    using GalsaNia.BW.Game.Core.Game;
    using GalsaNia.BW.Game.Core.EventArguments;

    /// <summary>
    ///  Represents an event where a player discovers certain fields
    /// </summary>
    public class FieldDiscoveredTriggerEvent : TriggerEvent
    {
        /// <summary>
        /// A hash set, so checking each discovered field is a fast membership test.
        /// </summary>
        private HashSet<Hex> _validHexes;

        /// <summary>
        /// Team defaults to 0 until it is set.
        /// </summary>
        private int _team;

        private Map _map;

        public FieldDiscoveredTriggerEvent()
        {
            this._validHexes = new HashSet<Hex>();
        }

        /// <summary>
        ///  The team we are interested in
        /// </summary>
        public int Team
        {
            get { return this._team; }
            set { this._team = value; }
        }

        public override void RegisterWithGame(GameInstance game)
        {
            // The map is kept so UnregisterFromGame detaches from the same event source it
            // subscribed to.
            this._map = game.Map;
            this._map.Trigger.Global.FieldDiscovered += this.OnFieldDiscovered;
        }

        public override void UnregisterFromGame()
        {
            // Unregistering without an earlier registration does nothing.
            if (this._map != null)
            {
                this._map.Trigger.Global.FieldDiscovered -= this.OnFieldDiscovered;
            }
            this._map = null;
        }

        private void OnFieldDiscovered(object sender, FieldDiscoveredEventArgs e)
        {
            // Both tests must pass. A valid hex discovered by another team, or any hex outside the
            // set, is ignored, and a match can fire more than once.
            if (this._validHexes.Contains(e.Field) && this._team == e.Team)
                this.OnTriggered(new ItemEventArgs<IEventContext>(new EventContext("field", e.Field, "team", e.Team)));
        }

        public IEnumerable<Hex> ValidHexes
        {
            get
            {
                // The getter returns the internal set itself.
                return this._validHexes;
            }

            set
            {
                // The setter copies the given sequence and drops duplicates, so later changes to
                // the caller's collection do not reach this trigger.
                this._validHexes = new HashSet<Hex>(value);
                this._validHexes.TrimExcess();
            }
        }


        public override string ToString()
        {
            // Hexes are joined with no separator. For example, hexes A and B for team 2 give "One
            // of AB discovered by Team 2".
            return string.Format("One of {0} discovered by Team {1}", this._validHexes.Aggregate(string.Empty, (soFar, each) => string.Format("{0}{1}", soFar, each)), this._team);
        }
    }
}
