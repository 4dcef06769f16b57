/*
 * Trigger action that creates units from template names for one team and hands them to orbital
 * support as a squad landing near a target hex. RegisterWithGame must run before Execute, because
 * it supplies the unit manager and map. The loader builds the action only when the type attribute
 * matches. It reads and writes the team, the hex coordinates and one "unit" child node per
 * template name.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Missions.Abilities;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class OrbitalDropUnits : Triggers.Action
    {
        private UnitManager _units;
        private Map _map;

        public List<string> SquadTemplateNames = new List<string>();
        public Hex Field;
        public int Team { get; set; }
        
        public override void RegisterWithGame( GameInstance game )
        {
            base.RegisterWithGame( game );
            _units = game.Units;
            _map = game.Map;
        }

        public override void Execute(IEventContext e)
        {
            var units = new List<Unit>();
            foreach (var name in SquadTemplateNames)
            {
                // Units are created in list order, so the first template gets the legal hex
                // nearest the field.
                units.Add(_units.Create(name, this.Team));
            }

            // A default hex means "no fixed field": the hex is taken from the event on each run.
            var field = Field;
            if (field == new Hex())
            {
                field = e.GetValue<Hex>();
            }
            var squad = new OrbitalDropSquad(_map);
            var count = 0;
            // Hexes are visited nearest first, and each unit takes the next hex its movement
            // module accepts. A hex rejected for one unit is passed over, not offered to the next
            // unit. Example: with templates A and B and hexes at distances 0, 1 and 2, if A
            // rejects distance 0, A gets distance 1 and B gets distance 2.
            foreach (var hex in _map.Hexes.OrderBy(f => f.Distance(field)))
            {
                // Stops once every created unit has a hex; if the map runs out first, the
                // remaining created units stay out of the squad.
                if (count >= units.Count) break;
                var unit = units[count];
                var movement = unit.Modules.FindFirst<MovementModule>();
                var legal = movement.IsLegalHex(hex, false);
                if (!legal) continue;

                // Every dropped unit faces north.
                squad.Units.Add(new OrbitalSupportUnit(unit, hex, SegmentDirection.North));
                count++;
            }

            OrbitalSupport.RequestOrbitalSupport(squad);
        }

        public override string ToString()
        {
            return "Drop a Squad of Units from the Orbit!";
        }
    }

    public class OrbitalDropUnitsActionLoader : ILoader<Triggers.Action>
    {
        #region ILoader<Action> Members

        public Triggers.Action Load(IGraphSerializer serializer)
        {
            // Returns null for any other type attribute.
            if (serializer.GetAttribute("type", "") == "OrbitalDropUnits")
            {
                var action = new OrbitalDropUnits();
                action.Team = serializer.GetAttribute("team", 0);
                var x = serializer.GetAttribute("x", 0);
                var y = serializer.GetAttribute("y", 0);
                // Missing x or y attributes default to 0.
                action.Field = new Hex(x, y);
                var children = serializer.GetChildNodes("unit");
                foreach (var unit in children)
                {
                    action.SquadTemplateNames.Add(unit.Text);
                }
                return action;
            }
            return null;
        }

        public bool Save(Triggers.Action item, IGraphSerializer serializer)
        {
            // Writes nothing and returns false for actions of any other type.
            var tag = item as OrbitalDropUnits;
            if (tag != null)
            {
                serializer.SetAttribute("type", "OrbitalDropUnits");
                serializer.SetAttribute("team", tag.Team);
                serializer.SetAttribute("x", tag.Field.X);
                serializer.SetAttribute("y", tag.Field.Y);
                foreach (var name in tag.SquadTemplateNames)
                {
                    var child = serializer.CreateChildNode("unit");
                    child.Text = name;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region ILoader<Action> Members


        public Triggers.Action CreateNew()
        {
            return new OrbitalDropUnits();
        }

        public string Name
        {
            get { return "Drop a Squad of Units from the Orbit!"; }
        }

        #endregion
    }
}
