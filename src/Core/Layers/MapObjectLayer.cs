using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core.MapObjects;

namespace GalsaNia.BW.Game.Core.Layers {
    /// <summary>
    /// Divides the map in HexMap chunks, contains references to MapObjects
    /// </summary>
    public class MapObjectLayer : HexMap<List<MapObject>> {
        /// <summary>
        /// Every field gets its own empty list, so Add, Remove and GetMovecostId never meet a null
        /// cell.
        /// </summary>
        public override void SetSize(int width, int height) {
            base.SetSize(width, height);
            for (int x = 0; x < width; ++x)
                for (int y = 0; y < height; ++y) {
                    this[x, y] = new List<MapObject>();
                }
        }

        internal void Add(MapObjects.MapObject mapObject, Hex field) {
            this[field].Add(mapObject);
            // Marks the cell dirty so listeners of the layer see the change.
            FlagDirty(field.X, field.Y);
        }

        internal void Remove(MapObjects.MapObject mapObject, Hex field) {
            // Removing an object that is not on the field changes nothing, but the cell is still
            // flagged dirty.
            this[field].Remove(mapObject);
            FlagDirty(field.X, field.Y);
        }

        /// <summary>
        /// Returns the first MapObject's MovecostID that is valid from the given field.
        /// Returns -1 if there is no MovecostID
        /// </summary>
        internal int GetMovecostId(Hex field) {
            foreach (MapObject mapObject in this[field]) {
                // Zero counts as "no move cost" here, just like a negative value, and the first
                // object in insertion order wins.
                if (mapObject.Template.MovecostID > 0) return mapObject.Template.MovecostID;
            }
            return -1;
        }
    }
}
