/*
 * Fires a trigger whenever the game's unit manager reports a unit death, optionally limited by a
 * unit filter. The manager kept at registration is the one UnregisterFromGame detaches from, and
 * each accepted death passes the dead unit and its source to OnTriggered.
 */
using System.ComponentModel;

using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class UnitDiedTriggerEvent : TriggerEvent
    {
        IUnitFilter _unitFilter;

        UnitManager _units;

        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitDied += OnUnitDied;

        }
        public override void UnregisterFromGame()
        {
            // Guards against unregistering twice or before registering.
            if (_units == null)
            {
                return;
            }
            _units.OnUnitDied -= OnUnitDied;
            _units = null;
        }

        void OnUnitDied(object sender, DieEventArgs e)
        {
            // With no filter every death fires; with a filter only matching units do.
            if ((_unitFilter != null && _unitFilter.Match(e.Unit)) || (_unitFilter == null))
            {
                // Besides the unit, the context carries the death's source under "source".
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext(new object[] { "unit", e.Unit, "source", e.Source })));
            }
        }

        /// <summary>
        /// The filter which decides which unit's death fires the trigger
        /// </summary>
        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get
            {
                return _unitFilter;
            }
            set
            {
                _unitFilter = value;
            }
        }

        public override string ToString()
        {
            return string.Format("Unit matching {0} died", _unitFilter);
        }
    }
}
