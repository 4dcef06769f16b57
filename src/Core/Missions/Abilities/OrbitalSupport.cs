/*
 * Runs orbital drops and extractions behind one static gate, so only one of either can be in
 * progress at a time. A caller builds an OrbitalDropSquad of units with target hexes and facings,
 * or an OrbitalExtraction of units already on the map, and passes it to an OrbitalSupport Request
 * method. When a Visualization is set, the request is handed to it and stays open until the
 * matching Complete method runs, which places or removes the units and reopens the gate. Without a
 * Visualization the Complete method runs at once inside the request. Each group raises its own
 * event once its units are placed or removed.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using System;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Missions.Abilities
{
    /// <summary>
    /// Pairs a unit with the hex and facing it is placed at when its squad spawns.
    /// </summary>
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
        /// Places the unit, starts its turn for its owner, and only then calls UseAllActions. Units
        /// without an ActionModule are placed and started but keep their actions.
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

    /// <summary>
    /// Units spawned together on one map; SquadDeployed fires once, after the last unit is placed.
    /// </summary>
    public class OrbitalDropSquad
    {
        private Map _map;
        public List<OrbitalSupportUnit> Units;
        public event EventHandler<EventArgs> SquadDeployed;

        public OrbitalDropSquad(Map map, IEnumerable<OrbitalSupportUnit> supportSquad)
        {
            _map = map;
            // The List constructor copies the sequence, so later changes to the source collection
            // do not change the squad.
            Units = new List<OrbitalSupportUnit>(supportSquad);
        }

        public OrbitalDropSquad(Map map)
        {
            _map = map;
            Units = new List<OrbitalSupportUnit>();
        }

        /// <summary>
        /// Spawns in list order; the event is raised even when the squad is empty.
        /// </summary>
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
        /// Taken from the first unit only, the others are not checked; an empty squad reports -1.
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
    /// <summary>
    /// Units removed together; UnitsExtracted fires after the removals and the map broadcast.
    /// </summary>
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
        /// Removes every unit first, then broadcasts map changes once for the whole batch before
        /// raising the event.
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
        /// Team of the first unit; -1 when the list is empty.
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

    public class OrbitalSupport
    {
        /// <summary>
        /// Shared by drops and extractions. True from a successful request until the matching
        /// Complete call, and while true every further request returns false.
        /// </summary>
        private static bool _awaitingCompletion = false;

        /// <summary>
        /// When null, requests complete synchronously. When set, it receives the squad or
        /// extraction, and IsReady stays false until a Complete method is called.
        /// </summary>
        public static IOrbitalSupportVisualization Visualization;

        public static bool IsReady
        {
            get { return !_awaitingCompletion; }
        }

        /// <summary>
        /// Does nothing unless a request is outstanding. The squad passed here is the one spawned,
        /// whichever squad was requested.
        /// </summary>
        public static void CompleteOribtalSupport(OrbitalDropSquad supportSquad)
        {
            if (!_awaitingCompletion)
                return;

            supportSquad.Spawn();
            _awaitingCompletion = false;
        }

        /// <summary>
        /// requests orbital support. if the orbital support was requested,
        /// the return value isTRUE. if the mission is already waiting for
        /// an orbital support visualization, this value is FALSE.
        /// </summary>
        /// <returns></returns>
        public static bool RequestOrbitalSupport(OrbitalDropSquad supportSquad)
        {
            if (_awaitingCompletion)
                return false;

            // Set before the branch so the synchronous CompleteOribtalSupport call passes its own
            // check; with the flag still false it would return without spawning.
            _awaitingCompletion = true;
            if (Visualization != null)
                Visualization.DropSquad(supportSquad);
            else
                CompleteOribtalSupport(supportSquad);

            return true;
        }

        /// <summary>
        /// Mirrors RequestOrbitalSupport; a pending drop blocks an extraction and the other way
        /// round, since both use the same flag.
        /// </summary>
        public static bool RequestOrbitalExtraction(OrbitalExtraction extraction)
        {
            if (_awaitingCompletion)
                return false;

            _awaitingCompletion = true;
            if (Visualization != null)
                Visualization.Extract(extraction);
            else
                CompleteOrbitalExtraction(extraction);
            return true;
        }

        /// <summary>
        /// Runs the extraction only while a request is outstanding, then reopens the gate.
        /// </summary>
        public static void CompleteOrbitalExtraction(OrbitalExtraction extraction)
        {
            if (!_awaitingCompletion)
                return;

            extraction.Extract();
            _awaitingCompletion = false;
        }
    }
}
