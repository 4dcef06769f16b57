/*
 * Raises a trigger when the unit manager reports that one unit was loaded into another, provided
 * the container and the loaded unit each pass their optional filter. Registering subscribes to the
 * manager's loading event, and unregistering removes that handler and drops the manager. The event
 * context passes e.Unit under the key unit.
 */
using System.ComponentModel;
using GalsaNia.BW.Game.Core.EventArguments;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Filter;
using GalsaNia.BW.Game.Core.Units.UnitEventArgs;

namespace GalsaNia.BW.Game.Core.Triggers.Implementation.Triggers
{
    public class UnitLoadedTriggerEvent : TriggerEvent
    {
        private IUnitFilter _containerUnitFilter;
        private IUnitFilter _loadedUnitFilter;
        private UnitManager _units;
        
        public UnitLoadedTriggerEvent() { }

        public override void RegisterWithGame(GameInstance game)
        {
            _units = game.Units;
            _units.OnUnitLoadedUnit += OnUnitLoadedUnit;
        }

        public override void UnregisterFromGame()
        {
            // The null check makes unregistering without a registration, or a second time, a
            // no-op.
            if (_units != null)
            {
                _units.OnUnitLoadedUnit -= OnUnitLoadedUnit;
                _units = null;
            }
        }

        private void OnUnitLoadedUnit(object sender, LoadedUnitEventArgs e)
        {
            // A null filter counts as a match, so with neither filter set, every load fires the
            // trigger.
            var containerMatch = (_containerUnitFilter != null && _containerUnitFilter.Match(e.ContainerUnit)) || _containerUnitFilter == null;
            if (!containerMatch)
                return;

            // Tested only after the container has passed; the trigger fires only when both filters
            // match.
            var unitMatch = (_loadedUnitFilter != null && _loadedUnitFilter.Match(e.LoadedUnit)) || _loadedUnitFilter == null;
            if (containerMatch)
            {
                if (unitMatch)
                {
                    OnTriggered(new ItemEventArgs<IEventContext>(new EventContext(new object[] { "unit", e.Unit })));
                }
            }
        }

        [Browsable(false)]
        public IUnitFilter ContainerUnitFilter
        {
            get { return _containerUnitFilter; }
            set { _containerUnitFilter = value; }
        }

        [Browsable(false)]
        public IUnitFilter LoadedUnitFilter
        {
            get { return _loadedUnitFilter; }
            set { _loadedUnitFilter = value; }
        }

        public override string ToString()
        {
            // A filter that is null formats as an empty string here.
            return string.Format("Unit matching {0} loaded unit matching {1}", _containerUnitFilter, _loadedUnitFilter);
        }


    }
}
