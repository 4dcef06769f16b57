/*
 * Fires once the last unit matching UnitFilter has died. RegisterWithGame keeps the game's
 * UnitManager and subscribes to its death event. Each death of a matching unit scans all units,
 * and the event triggers only if no other unit still matches. The trigger context carries the dead
 * unit as "unit" and the killer as "source". UnitFilter must be set before any death reaches
 * OnUnitDied.
 */
using System.ComponentModel;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.EventArguments;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class AllDestroyedTriggerEvent : TriggerEvent
    {
        private IUnitFilter _unitFilter;
        private UnitManager _units;

        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitDied += OnUnitDied;
        }

        public override void UnregisterFromGame()
        {
            // Returns early when never registered or already unregistered, so calling it twice
            // detaches the handler only once.
            if (_units == null)
            {
                return;
            }

            _units.OnUnitDied -= OnUnitDied;
            // Clearing the reference lets the null check above recognise the unregistered state.
            _units = null;
        }

        private void OnUnitDied(object sender, DieEventArgs e)
        {
            if (!_unitFilter.Match(e.Unit))
            {
                return;
            }

            // The dying unit is skipped explicitly so its own match cannot block the trigger. With
            // two matching units, the first death finds the other and returns; the second death
            // finds none and triggers.
            foreach (var p in _units.GetUnits())
            {
                if (p != e.Unit && _unitFilter.Match(p))
                {
                    return;
                }
            }

            OnTriggered(new ItemEventArgs<IEventContext>(new EventContext("unit", e.Unit, "source", e.Source)));
        }

        /// <summary>
        /// Browsable(false) hides this property from ComponentModel-based property grids.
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
            return string.Format("All units matching {0} destroyed", _unitFilter);
        }
    }
}
