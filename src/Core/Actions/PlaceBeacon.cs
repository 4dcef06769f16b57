/*
 * Defines a trigger action that adds or removes a vision beacon on one team's visibility layer,
 * and a loader that reads and writes the action's settings as serializer attributes.
 * RegisterWithGame must run before Execute, because it caches the map's visibility layers that
 * Execute looks up by team.
 */
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.Resources;
using GalsaNia.BW.Game.Core.Resources.Serialization;
using GalsaNia.BW.Game.Core.Triggers;
using GalsaNia.BW.Game.Core.Units;
using Action = GalsaNia.BW.Game.Core.Triggers.Action;

namespace GalsaNia.BW.Game.Core.Actions
{
    public class PlaceBeacon : Action
    {
        /// <summary>
        /// Visibility layers cached by RegisterWithGame; null until that call.
        /// </summary>
        private VisibilityLayerCollection _vision;

        /// <summary>
        /// Target hex. If it is left at default(Hex), Execute takes the hex from the event context
        /// instead.
        /// </summary>
        public Hex Position
        {
            get;
            set;
        }

        public int VisionPoints
        {
            get;
            set;
        }

        public int Team
        {
            get;
            set;
        }
        /// <summary>
        /// Removal passes only this value to the layer, so a removing action needs the ID that the
        /// adding action used.
        /// </summary>
        public string ID
        {
            get;
            set;
        }
        /// <summary>
        /// When true, Execute removes the beacon with ID and ignores Position and VisionPoints.
        /// </summary>
        public bool Remove
        {
            get;
            set;
        }
        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);
            _vision = game.Map.Visibility;
        }

        public override void Execute(IEventContext e)
        {
            VisibilityLayer layer = _vision.GetLayer(Team);

            // For example, with Position at default(Hex), an event carrying hex (3, 4) places the
            // beacon at (3, 4). Any other Position takes precedence over the event.
            Hex target = Position == default(Hex) ? e.GetValue<Hex>() : Position;
            // If the team has no layer, the action does nothing.
            if (layer != null)
            {
                if (Remove == false)
                {
                    var beacon = new VisionBeacon();
                    beacon.Position = target;
                    beacon.VisionPoints = VisionPoints;
                    beacon.ID = ID;
                    layer.AddBeacon(beacon);
                }
                else
                {
                    layer.RemoveBeacon(ID);
                }
            }
        }

        public override string ToString()
        {
            // Shows the stored Position, not the event hex it may resolve to, and does not mention
            // Remove.
            return string.Format("Place Beacon with {0} Vision Points of Team {1} at {2}", VisionPoints, Team, Position);
        }
    }

    public class PlaceBeaconActionLoader : ILoader<Action>
    {
        /// <summary>
        /// Returns null for nodes whose type attribute is not PlaceBeacon. Missing attributes load
        /// as 0, a null ID, or adding rather than removing.
        /// </summary>
        public Action Load(IGraphSerializer serializer)
        {
            if (serializer.GetAttribute("type", "") != "PlaceBeacon")
                return null;

            var action = new PlaceBeacon();
            action.Position = new Hex(serializer.GetAttribute("x", 0), serializer.GetAttribute("y", 0));
            action.VisionPoints = serializer.GetAttribute("vision", 0);
            action.Team = serializer.GetAttribute("team", 0);
            action.ID = serializer.GetAttribute<string>("id", null);
            action.Remove = serializer.GetAttribute("remove", false);
            return action;
        }

        /// <summary>
        /// Writes the same attribute names that Load reads. Returns false for any other action
        /// type.
        /// </summary>
        public bool Save(Action item, IGraphSerializer serializer)
        {
            var action = item as PlaceBeacon;

            if (action != null)
            {
                serializer.SetAttribute("type", "PlaceBeacon");
                serializer.SetAttribute("x", action.Position.X);
                serializer.SetAttribute("y", action.Position.Y);
                serializer.SetAttribute("vision", action.VisionPoints);
                serializer.SetAttribute("team", action.Team);
                serializer.SetAttribute("id", action.ID);
                serializer.SetAttribute("remove", action.Remove);
                return true;
            }

            return false;
        }

        public Action CreateNew()
        {
            return new PlaceBeacon();
        }

        public string Name
        {
            get { return "PlaceBeacon"; }
        }
    }
}
