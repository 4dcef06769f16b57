/*
 * Loads and saves the map-object layer. LoadMap empties the manager, then creates, places and adds
 * one object for each mapobject child node. SaveMap writes each managed object back as such a
 * node. Type, position and direction are handled here, and each object serializes its own extra
 * data into the same node.
 */
using GalsaNia.BW.Game.Core.MapObjects;

namespace GalsaNia.BW.Game.Core.Resources
{
    public class MapObjectLoader : IMapLoader
    {
        private Game.GameProcessor _processor;
        private MapObjectManager _moManager;

        public MapObjectLoader(Game.GameProcessor processor, MapObjectManager MaoObjectManager)
        {
            _processor = processor;
            _moManager = MaoObjectManager;
        }

        public void LoadMap(IGraphSerializer element)
        {
            // Clearing first means that loading replaces the current objects instead of adding to
            // them.
            _moManager.Clear();

            foreach (var objectNode in element.GetChildNodes("mapobject"))
            {
                LoadMapObjects(objectNode);
            }
        }

        public void SaveMap(IGraphSerializer element)
        {
            foreach (var mapObject in _moManager.GetMapObjects())
            {
                var objectElement = element.CreateChildNode("mapobject");
                objectElement.SetAttribute("type", mapObject.Name);
                objectElement.SetAttribute("x", mapObject.Position.X);
                objectElement.SetAttribute("y", mapObject.Position.Y);
                // Direction is stored as its integer value and cast back to SegmentDirection on
                // load.
                objectElement.SetAttribute("dir", (int)mapObject.Direction);
                mapObject.Serialize(objectElement);
            }
        }

        private void LoadMapObjects(IGraphSerializer objectElement)
        {
            string typeName = objectElement.GetAttribute<string>("type", null);
            int x = objectElement.GetAttribute<int>("x", 0);
            int y = objectElement.GetAttribute<int>("y", 0);
            int d = objectElement.GetAttribute<int>("dir", 0);

            // A node is skipped without error if it has no type, or if its type is neither a known
            // template nor prefixed with _wreck_.
            if (typeName != null && (typeName.StartsWith("_wreck_") || _moManager.MapObjectTemplates.Contains(typeName)))
            {
                MapObject newObject = _moManager.Create(typeName);
                // Position and direction are set before Deserialize, so the object reads its own
                // data after they are in place.
                newObject.Position = new Hex(x, y);
                newObject.Direction = (SegmentDirection)d;
                newObject.Deserialize(objectElement);
                _moManager.Add(newObject);
            }
        }


    }
}
