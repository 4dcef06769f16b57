/*
 * Reads and writes a map's units through IGraphSerializer nodes. LoadMap clears the UnitManager
 * and then rebuilds one unit from each "unit" child node. SaveMap writes one "unit" node per unit,
 * in ascending Id order. A unit on the map stores its position and direction. A unit off the map
 * stores a "loaded" flag instead. Each unit then reads or writes its own extra state through
 * LoadGameState/SaveGameState. Loading also adds a LocalHuman player for any team the
 * GameProcessor does not know yet.
 */
namespace GalsaNia.BW.Game.Core.Resources
{
    using System;
    using GalsaNia.BW.Game.Core.Game;
    using GalsaNia.BW.Game.Core.Units;

    using System.Linq;


    /// <summary>
    /// Loads and saves the unit state manager
    /// </summary>
    public class UnitLoader : IMapLoader
    {
        private UnitManager _unitManager;

        private GameProcessor _processor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitLoader"/> class.
        /// </summary>
        public UnitLoader(GameProcessor processor, UnitManager UnitManager)
        {
            this._processor = processor;
            this._unitManager = UnitManager;
        }

        /// <see cref="IMapLoader.LoadMap"/>
        public void LoadMap(IGraphSerializer element)
        {
            // Clearing first means loading replaces the current units instead of merging with
            // them.
            this._unitManager.Clear();

            foreach (IGraphSerializer unitElement in element.GetChildNodes("unit"))
            {
                this.LoadUnit(unitElement);
            }
        }

        /// <see cref="IMapLoader.SaveMap"/>
        public void SaveMap(IGraphSerializer element)
        {
            // Sorting by Id keeps the order of the saved nodes the same from one save to the next.
            foreach (var unit in this._unitManager.GetUnits().OrderBy(each => each.Id))
            {
                IGraphSerializer xmlUnit = element.CreateChildNode("unit");

                xmlUnit.SetAttribute("id", unit.Id);
                xmlUnit.SetAttribute("type", unit.Name);
                xmlUnit.SetAttribute("team", unit.Team);

                // Only units on the map get coordinates. LoadUnit reads the "loaded" flag written
                // in the else branch to choose between Spawn and Create.
                if (unit.Placement.IsOnMap)
                {
                    xmlUnit.SetAttribute("x", unit.Placement.Position.X);
                    xmlUnit.SetAttribute("y", unit.Placement.Position.Y);
                    xmlUnit.SetAttribute("dir", unit.Placement.Direction);
                }
                else 
                {
                    xmlUnit.SetAttribute("loaded", true);
                }
                unit.SaveGameState(xmlUnit);
            }
        }

        private void LoadUnit(IGraphSerializer unitNode)
        {
            // get all relevant data
            string unitType = unitNode.GetAttribute<string>("type", null);
            int teamId = unitNode.GetAttribute<int>("team", 0);

            // A missing "loaded" attribute counts as false. The unit is then spawned at x/y, and
            // each of these defaults to 0 when absent.
            bool loaded = unitNode.GetAttribute<bool>("loaded", false);

            int unitId = unitNode.GetAttribute<int>("id", 0);

            // A node is skipped without any message if it has no type or a type that UnitTemplates
            // does not contain. No player is created for it.
            if (unitType != null && this._unitManager.UnitTemplates.Contains(unitType))
            {
                this.EnsurePlayer(teamId);
                Unit newUnit = null;
                if (!loaded)
                {
                    int x = unitNode.GetAttribute<int>("x", 0);
                    int y = unitNode.GetAttribute<int>("y", 0);

                    int direcation = unitNode.GetAttribute<int>("dir", 0);

                    // The stored direction integer is cast straight to SegmentDirection.
                    newUnit = this._unitManager.Spawn(unitId, unitType, teamId, new Hex(x, y), (SegmentDirection)direcation);
                }
                else
                {
                    newUnit = this._unitManager.Create(unitId, unitType, teamId);
                }

                // The unit's own state is read last, once the unit already exists in the manager.
                newUnit.LoadGameState(unitNode);
            }
        }

        private void EnsurePlayer(int team)
        {
            if (this._processor.GetPlayer(team) == null)
            {
                // Every player added here is LocalHuman, whatever the team number.
                this._processor.AddPlayer(new Player(team, Game.PlayerType.LocalHuman));
            }
        }
    }
}
