/*
 * Fires when any unit in the game matches the configured unit filter. It checks once on
 * registration and again each time the UnitManager reports a unit added or a unit changing team.
 */
namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    using GalsaNia.BW.Game.Core.Game;
    using GalsaNia.BW.Game.Core.Units.Filter;
    using System.ComponentModel;
    using GalsaNia.BW.Game.Core.Units.UnitEventArgs;
    using EventArguments;
    using Units;

    public class HasUnitTriggerEvent : TriggerEvent
    {
        /// <summary>
        /// Check calls Match on this filter with no null test, so it must be set before the trigger
        /// is registered.
        /// </summary>
        private IUnitFilter _unitFilter;
        private UnitManager _units;

        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            this._units.OnUnitAdded += this.OnUnitAdded;
            this._units.OnUnitChangedTeam += OnUnitChangedTeam;

            // This first check catches units that already match before any event arrives.
            Check();
        }

        private void OnUnitChangedTeam(object sender, UnitChangedEventArgs e)
        {
            Check();
        }

        private void OnUnitAdded(object sender, UnitEventArgs e)
        {
            Check();
        }

        public override void UnregisterFromGame()
        {
            // Does nothing if the trigger is not registered.
            if (_units != null)
            {
                this._units.OnUnitAdded -= this.OnUnitAdded;
                this._units.OnUnitChangedTeam -= this.OnUnitChangedTeam;
                this._units = null;
            }
        }

        /// <summary>
        /// Fires at most once per check, at the first matching unit, with an empty context. Any
        /// later add or team change checks again and can fire again.
        /// </summary>
        private void Check()
        {
            foreach (Unit unit in _units.GetUnits())
            {
                if (_unitFilter.Match(unit))
                {
                    OnTriggered(new ItemEventArgs<IEventContext>(new EventContext()));
                    return;
                }
            }
        }

        /// <summary>
        /// The Browsable(false) attribute hides this property from property-grid style editors.
        /// </summary>
        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }

        public override string ToString()
        {
            return string.Format("Has a unit matching {0}", _unitFilter);
        }
    }
}
