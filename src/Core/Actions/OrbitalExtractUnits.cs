/*
 * A trigger action that collects units and passes them, together with the map, to an orbital
 * extraction request. RegisterWithGame must run before Execute, because it captures the game's
 * unit manager and map, which Execute then uses.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions.Abilities;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Units.Filter;
using System.Linq;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class OrbitalExtractUnits : Action
    {
        private UnitManager _units;
        private Map _map;
        private IUnitFilter _unitFilter;

        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _units = game.Units;
            _map = game.Map;
        }

        public override void Execute(IEventContext e)
        {
            // Without a filter, only the unit stored under the "unit" key of the event context is
            // extracted. With a filter, every unit from the manager that matches is collected, and
            // the event's own unit is ignored.
            var units = _unitFilter == null
                            ? new List<Unit> { e.GetValue<Unit>("unit") }
                            : _units.GetUnits().Where(each => _unitFilter.Match(each)).ToList();

            var request = new OrbitalExtraction(_map, units);
            OrbitalSupport.RequestOrbitalExtraction(request);
        }

        public IUnitFilter UnitFilter
        {
            get { return _unitFilter; }
            set { _unitFilter = value; }
        }

        public override string ToString()
        {
            return "Extract a group of Units from the Orbit!";
        }
    }
}
