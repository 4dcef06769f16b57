/*
 * Raises a trigger whenever the game's unit manager reports that a unit fought, passing that unit
 * in the event context under the key unit. It subscribes in RegisterWithGame and unsubscribes in
 * UnregisterFromGame. An optional unit filter narrows which units fire it.
 */
using GalsaNia.BW.Game.Core.EventArguments;
using System.ComponentModel;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class UnitFoughtTriggerEvent : TriggerEvent
    {
        private IUnitFilter _unitFilter;
        private UnitManager _units;
        
        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitFought += OnUnitFought;
        }

        public override void UnregisterFromGame()
        {
            // Calling this without a prior registration, or a second time, does nothing.
            if (_units == null) return;
            _units.OnUnitFought -= OnUnitFought;
            _units = null;
        }

        private void OnUnitFought(object sender, UnitEventArgs e)
        {
            // A null filter lets every unit through; otherwise only units the filter matches fire
            // the trigger.
            if (_unitFilter != null && _unitFilter.Match(e.Unit) || _unitFilter == null)
            {
                OnTriggered(new ItemEventArgs<IEventContext>(new EventContext( new object[] { "unit", e.Unit } )));
            }
        }

        [Browsable(false)]
        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }

        public override string ToString()
        {
            // A null filter formats as an empty string in this text.
            return string.Format("Unit matching {0} fought", UnitFilter);
        }


    }
}
