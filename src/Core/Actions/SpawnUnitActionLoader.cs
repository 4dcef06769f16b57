/*
 * Maps SpawnUnit actions to and from serializer attributes: unit template name, team, hex
 * coordinates x and y, and facing direction. Load handles only the "SpawnUnit" type and returns
 * null for any other. Save accepts only SpawnUnit instances and returns false for anything else.
 */
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Resources;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class SpawnUnitActionLoader : ILoader<Action>
    {
        public Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") == "SpawnUnit")
            {
                var action = new SpawnUnit();

                action.UnitTemplateName = serializer.GetAttribute("unittype", "");
                // Missing team, x or y attributes default to 0, so an incomplete entry spawns at
                // hex (0, 0) for team 0.
                action.Team = serializer.GetAttribute("team", 0);
                int x = serializer.GetAttribute("x", 0);
                int y = serializer.GetAttribute("y", 0);
                action.Field = new Hex(x, y);
                // Direction is optional on load and falls back to North. Save always writes it, so
                // a saved entry keeps its facing when loaded again.
                if (serializer.HasAttribute("direction"))
                    action.Direction = serializer.GetAttribute<SegmentDirection>("direction", SegmentDirection.North);
                else
                    action.Direction = SegmentDirection.North;

                return action;
            }

            return null;
        }

        public bool Save(Action item, IGraphSerializer serializer)
        {
            SpawnUnit s = item as SpawnUnit;
            if (s != null)
            {
                serializer.SetAttribute("type", "SpawnUnit");
                serializer.SetAttribute("unittype", s.UnitTemplateName);
                serializer.SetAttribute("team", s.Team);
                serializer.SetAttribute("x", s.Field.X);
                serializer.SetAttribute("y", s.Field.Y);
                serializer.SetAttribute("direction", s.Direction);

                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new SpawnUnit();
        }

        public string Name
        {
            get
            {
                return "Spawn a new Unit";
            }
        }
    }
}
