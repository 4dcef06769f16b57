using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using System;

namespace GalsaNia.BW.Game.Core.Missions.Abilities
{
    public class OrbitalSupportUnit
    {
        public Unit Unit;
        public Hex Position;
        public SegmentDirection Orientation;

        public OrbitalSupportUnit(Unit unit, Hex position, SegmentDirection orientation)
        {
            Unit = unit;
            Position = position;
            Orientation = orientation;
        }

        /// <summary>
        /// Arrives with all its actions used up, so a dropped unit cannot act in the turn it lands.
        /// </summary>
        public void Spawn(Map map)
        {
            Unit.AddToMap(map, Position, Orientation);
            Unit.TurnStarted(Unit.OwnerPlayer, false);
            var actionMod = Unit.Modules.FindFirst<ActionModule>();
            if (actionMod != null)
            {
                actionMod.UseAllActions();
            }
        }
    }

    public class OrbitalDropSquad
    {
        private Map _map;
        public List<OrbitalSupportUnit> Units;
        public event EventHandler<EventArgs> SquadDeployed;

        public OrbitalDropSquad(Map map, IEnumerable<OrbitalSupportUnit> supportSquad)
        {
            _map = map;
            Units = new List<OrbitalSupportUnit>(supportSquad);
        }

        public OrbitalDropSquad(Map map)
        {
            _map = map;
            Units = new List<OrbitalSupportUnit>();
        }

        public void Spawn()
        {
            foreach (OrbitalSupportUnit unit in Units)
            {
                unit.Spawn(_map);
            }
            if(SquadDeployed != null)
                SquadDeployed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Taken from the first unit; an empty squad gives -1.
        /// </summary>
        public int Team
        {
            get
            {
                if (this.Units.Count > 0)
                {
                    return Units[0].Unit.Team;
                }
                else
                {
                    return -1;
                }
            }
        }
    }
    public class OrbitalExtraction
    {
        private Map _map;
        public List<Unit> Units;

        public event EventHandler<EventArgs> UnitsExtracted;

        public OrbitalExtraction(Map map, IEnumerable<Unit> units)
        {
            _map = map;
            Units = new List<Unit>(units);
        }


        public OrbitalExtraction(Map map)
        {
            _map = map;
            Units = new List<Unit>();
        }

        /// <summary>
        /// Changes are broadcast once, after all units have been removed.
        /// </summary>
        public void Extract()
        {
            foreach (var unit in Units)
            {
                unit.RemoveFromMap();
            }
            _map.BroadcastChanges();
            if (UnitsExtracted != null)
            {
                UnitsExtracted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Taken from the first unit; an empty list gives -1.
        /// </summary>
        public int Team
        {
            get
            {
                if (this.Units.Count > 0)
                {
                    return Units[0].Team;
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}
