using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.Game;
using GalsaNia.BW.Game.Core.Layers;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Triggers;

namespace GalsaNia.BW.Game.Core.Actions
{
    /// <summary>
    /// Removes mapobjects from the field.
    /// </summary>
    /// <remarks>
    /// If no MapObjects are given, the map object from the event context is removed.
    /// </remarks>
    public class RemoveMapObject : Triggers.Action
    {
        /// <summary>
        /// Cached map
        /// </summary>
        private Map _map;

        /// <summary>
        /// Cached mapObjectLayer
        /// </summary>
        private MapObjectLayer _mapObjects;

        /// <summary>
        /// Gets or sets mapObjects.
        /// </summary>
        public List<MapObjectToRemove> MapObjects { get; set; }

        /// <summary>
        /// Caches objects from game
        /// </summary>
        public override void RegisterWithGame(GameInstance game)
        {
            base.RegisterWithGame(game);

            // Cached at registration. Execute relies on these fields, so the action must be
            // registered with a game before it runs.
            _map = game.Map;
            _mapObjects = _map.MapObjectLayer;
        }

        /// <summary>
        /// Removes the given map objects from the map,
        /// if set.
        /// </summary>
        /// <param name="context"></param>
        public override void Execute(Triggers.IEventContext context)
        {
            // A null or empty list means the action targets the map object carried by the
            // triggering event instead.
            if (MapObjects != null && MapObjects.Count > 0)
            {
                foreach (var toRemove in MapObjects)
                {
                    var list = _mapObjects[toRemove.x, toRemove.y];
                    // Only the first object on that field whose template name matches is removed.
                    // An entry with no match is ignored.
                    MapObject mapObject =
                        list.FirstOrDefault(elem => elem.Template.Name == toRemove.template);
                    if (mapObject != null)
                    {
                        mapObject.Remove();
                    }
                }
            }
            else
            {
                // The event context may carry no map object. Then nothing is removed.
                MapObject mapObject = context.GetValue<MapObject>("mapobject");
                if (mapObject != null)
                {
                    mapObject.Remove();
                }
            }
        }

        /// <summary>
        /// Implements the ToString method for an IAction.
        /// </summary>
        /// <returns>
        /// The string representation of this action.
        /// </returns>
        public override string ToString()
        {
            return "Remove mapobject";
        }
    }
}
