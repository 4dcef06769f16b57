/*
 * Extension methods that give unit offsets from a hex centre: a corner direction or a corner maps
 * to its HexGrid.CORNERS entry, and a segment maps to the midpoint of its two corners.
 */
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    public static class HexExtensions
    {
        public static Vector3 Vector(this CornerDirection cornerDir)
        {
            return HexGrid.CORNERS[(int)cornerDir];
        }

        public static Vector3 Vector(this HexCorner corner)
        {
            return HexGrid.CORNERS[(int)corner.Dir];
        }

        public static Vector3 Vector(this HexSegment segment)
        {
            Vector3 start = HexGrid.CORNERS[(int)segment.CornerCCW.Dir];
            Vector3 end = HexGrid.CORNERS[(int)segment.CornerCW.Dir];

            return (start + end) / 2.0f;
        }
    }
}
