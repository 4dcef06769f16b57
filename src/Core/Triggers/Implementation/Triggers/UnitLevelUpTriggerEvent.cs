/*
 * Fires the trigger each time the game's unit manager reports a unit leveling up, optionally only
 * for units that an IUnitFilter accepts. The unit is passed on in an event context built from the
 * pair "unit" and the unit.
 */
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
using GalsaNia.BW.Game.Core.Units.Filter;
using System.ComponentModel;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class UnitLevelUpTriggerEvent : TriggerEvent
    {

        private UnitManager _units;
        private IUnitFilter _unitFilter;

        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitLevelUp += OnUnitLevelUp;
        }

        public override void UnregisterFromGame()
        {
            // Returning early when not registered makes repeated calls harmless, including the one
            // made by Dispose.
            if (_units == null) return;

            _units.OnUnitLevelUp -= OnUnitLevelUp;
            _units = null;
        }

        private void OnUnitLevelUp(object sender, UnitEventArgs e)
        {
            // A null filter accepts every unit.
            if (_unitFilter != null && _unitFilter.Match(e.Unit) || _unitFilter == null)
                OnTriggered(new ItemEventArgs<IEventContext>((new EventContext(new object[] { "unit", e.Unit }))));
        }

        /// <summary>
        /// Browsable(false) hides the filter from property grids.
        /// </summary>
        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }

        public override string ToString()
        {
            return string.Format("Unit matching {0} leveled up", UnitFilter);
        }
    }
}
