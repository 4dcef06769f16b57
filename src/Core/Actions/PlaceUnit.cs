/*
 * Defines a trigger action that puts a unit on the map near a target hex, together with its
 * serializer loader. Before Execute runs, RegisterWithGame must cache the game's unit manager and
 * map. Execute finds the unit either by id or from the event context. It then asks the unit's
 * movement module for the closest free field within Range and places the unit there. The loader
 * stores the unit id, the hex coordinates and a facing direction.
 */
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using GalsaNia.BW.Game.Core.Units.Modules;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Game;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions {
    public class PlaceUnit : Action {
        UnitManager _units;
        Map _map;
        public int UnitId { get; set; }
        public Hex Field { get; set; }
        public SegmentDirection Direction { get; set; }

        /// <summary>
        /// Search radius around Field that is passed to FindClosestPlaceableField; it is not read
        /// or written by the loader, so it is always 5 after loading.
        /// </summary>
        public int Range = 5;

        public override void RegisterWithGame(GameInstance game) {
            base.RegisterWithGame(game);
            // Execute dereferences these cached fields, so it must not run before the action has
            // been registered with a game.
            _units = game.Units;
            _map = game.Map;
        }

        public override void Execute(IEventContext e) {
            Unit unit = null;
            // An id of -1 means "the unit carried by the triggering event", read from the context
            // key "unit"; the loader yields -1 whenever "unitid" is absent.
            if (UnitId == -1) {
                unit = e.GetValue<Unit>("unit");
            } else {
                unit = _units.GetUnitById(UnitId);
            }

            if (unit != null) {
                MovementModule module = unit.Modules.FindFirst<MovementModule>();
                Hex placableField = new Hex();
                NavLayer.FieldOccupationFlags flags = NavLayer.FieldOccupationFlags.NONE;

                // Nothing happens if the unit has no movement module or no placeable field exists
                // within Range of Field.
                if (module != null && module.FindClosestPlaceableField(Field, Range, flags, ref placableField)) {
                    unit.AddToMap(_map, placableField, Direction);
                    unit.TurnStarted(unit.OwnerPlayer, false);
                    // Changes are broadcast only after the unit has been added and its turn
                    // started.
                    _map.BroadcastChanges();
                }
            }
        }

        public override string ToString() {
            return string.Format("Place unit {0} at {1}", UnitId, Field);
        }
    }

    public class PlaceUnitActionLoader : ILoader<Action> {

        public Action Load(IGraphSerializer serializer) {
            if (serializer.GetAttribute("type", "") == "PlaceUnit") {
                PlaceUnit action = new PlaceUnit();
                action.UnitId = serializer.GetAttribute<int>("unitid", -1);
                int x = serializer.GetAttribute<int>("x", 0);
                int y = serializer.GetAttribute<int>("y", 0);
                action.Field = new Hex(x, y);
                // Nodes without a "direction" attribute face North, which is the same value used
                // as the fallback inside GetAttribute.
                if (serializer.HasAttribute("direction")) {
                    action.Direction = serializer.GetAttribute<SegmentDirection>("direction", SegmentDirection.North);
                } else {
                    action.Direction = SegmentDirection.North;
                }
                return action;
            }
            return null;
        }

        public bool Save(Action item, IGraphSerializer serializer) {
            PlaceUnit action = item as PlaceUnit;
            if (action != null) {
                serializer.SetAttribute("type", "PlaceUnit");
                // An id of -1 is left out of the node, so Load restores it through its -1 default.
                if (action.UnitId != -1) {
                    serializer.SetAttribute("unitid", action.UnitId);
                }
                serializer.SetAttribute("x", action.Field.X);
                serializer.SetAttribute("y", action.Field.Y);
                serializer.SetAttribute("direction", action.Direction);
                return true;
            }
            return false;
        }

        public Action CreateNew() {
            return new PlaceUnit();
        }

        public string Name {
            get { return "Place Unit"; }
        }
    }
}
