/*
 * Fires a trigger each time the game's unit manager reports that a unit changed team, optionally
 * limited by a unit filter. RegisterWithGame keeps the manager and subscribes to it,
 * UnregisterFromGame detaches from that same manager, and the handler forwards the unit to
 * OnTriggered inside an event context.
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
	public class UnitChangedTeamEvent : TriggerEvent
	{
        IUnitFilter _unitFilter;

        UnitManager _units;

        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitChangedTeam += OnUnitChangedTeam;

        }
        public override void UnregisterFromGame()
        {
            // Returns quietly when never registered or already unregistered, so repeated calls are
            // harmless.
            if (_units == null)
            {
                return;
            }
            _units.OnUnitChangedTeam -= OnUnitChangedTeam;
            _units = null;
        }


        void OnUnitChangedTeam(object sender, UnitChangedEventArgs e)
        {
            // A null filter lets every unit fire the trigger; otherwise only units the filter
            // matches do.
            if ((_unitFilter != null && _unitFilter.Match(e.Unit)) || (_unitFilter == null))
            {
                // The context array holds the string "unit" followed by the unit that changed
                // team.
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext(new object[] { "unit", e.Unit })));
            }
        }

        /// <summary>
        /// The filter which decides which unit's state change fires the trigger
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
            return string.Format("Unit matching {0} changed team", _unitFilter);
        }
	}
}
