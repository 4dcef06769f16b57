using System;
using System.Collections.Generic;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    public class HexGrid
    {
        #region Constants

        public const float HALF_SQRT_3 = 0.8660254f;
        public const float HALF = 0.5f;
        public const float ONE = 1.0f;

        /// <summary>
        /// Indicates whether the hex x coordinate is a "low" or "high" collumn.
        /// </summary>
        /// <param name="x">The x coordinate to check</param>
        /// <returns><c>true</c> if the x coordinate is a low collumn; <c>false</c> if higher.</returns>
        public static bool IsLowCollumn(int x)
        {
            // Odd columns count as low and are shifted half a hex width along world z. For
            // negative x the C# remainder is -1, so negative odd columns are never treated as low.
            return x % 2 == 1;
        }

        /// <summary>
        /// Vectors to the six corners of a hex, indexed by <see cref="CornerDirection"/>.
        /// </summary>
        public static List<Vector3> CORNERS = new List<Vector3> 
        { 
            new Vector3(-HALF, 0, HALF_SQRT_3),
            new Vector3(HALF, 0, HALF_SQRT_3),
            new Vector3(ONE, 0, 0),
            new Vector3(HALF, 0, -HALF_SQRT_3),
            new Vector3(-HALF, 0, -HALF_SQRT_3),
            new Vector3(-ONE, 0, 0)
        };
        #endregion

        #region HexToWorldPos
        /// <summary>
        /// Flat-topped hex layout with column spacing 1.5 * edgeLength and row spacing sqrt(3) *
        /// edgeLength. Rows grow toward negative z. With edge 1, hex (1, 0) maps to (1.5, 0,
        /// -0.866).
        /// </summary>
        public static Vector3 HexToWorldPos(int x, int y, float edgeLength = 1)
        {
            float width = (float)(Math.Sqrt(3) * edgeLength);

            // Low columns sit half a hex lower, which is further along negative z.
            float low = IsLowCollumn(x) ? -(width / 2.0f) : 0f;

            return new Vector3(x * 3.0f / 2.0f * edgeLength, 0.0f,
                                -y * width + low);
        }

        public static Vector3 HexToWorldPos(Hex field, float edgeLength = 1)
        {
            return HexToWorldPos(field.X, field.Y, edgeLength);
        }
        #endregion

        #region CornerToWorldPos
        public static Vector3 CornerToWorldPos(int x, int y, CornerDirection corner, float edgeLength = 1)
        {
            Vector3 p = HexToWorldPos(x, y, edgeLength);

            // Return immediately if this is just the center
            if (corner == CornerDirection.Center)
            {
                return p;
            }

            // Corner offsets are unit vectors, so they must be scaled by the edge length just like
            // the centre.
            p += CORNERS[(int)corner] * edgeLength;

            return p;
        }

        public static Vector3 CornerToWorldPos(HexCorner corner, float edgeLength = 1)
        {
            return CornerToWorldPos(corner.X, corner.Y, corner.Dir, edgeLength);
        }
        #endregion

        #region WorldToHex
        /// <summary>
        /// Converts a Unity world position back into a 2D hex coordinate.
        /// </summary>
        /// <param name="pos">Unity3D world position of the point to convert.</param>
        /// <param name="edgeLength">Length of a side on the hex.</param>
        /// <returns>The hex coordinates containing given position.</returns>
        public static Hex WorldToHex(Vector3 pos, float edgeLength = 1f)
        {
            const float S = 1.5f;

            float width = (float)(Math.Sqrt(3) * edgeLength);
            
            // Scales world position into fractional column and row units. z is negated to match
            // the -y used in HexToWorldPos.
            Vector2 gridPosition = new Vector2(pos.x / (S * edgeLength), -pos.z / width);
            
            int x = (int)Math.Floor(gridPosition.x);
            int y = (int)Math.Floor(gridPosition.y);
            float xFrac = gridPosition.x - x;
            float yFrac = gridPosition.y - y;
            float xFracI = ONE - xFrac;
            float yFracI = ONE - yFrac;
            float adjYf = yFrac - 0.5f;

            // Even and odd columns use mirrored candidate sets because odd columns are offset by
            // half a row. The code picks whichever candidate centre is closest in squared
            // distance, in grid units.
            if (x % 2 == 0)
            {
                double d1 = xFracI * xFracI + adjYf * adjYf;
                double d2 = xFrac * xFrac + yFracI * yFracI;
                double d3 = xFrac * xFrac + yFrac * yFrac;

                if (d2 < d1 && d2 < d3)
                {
                    return new Hex(x, y + 1);
                }
                else if (d3 < d1 && d3 < d2)
                {
                    return new Hex(x, y);
                }

                // Used when neither d2 nor d3 is strictly smallest, ties included.
                return new Hex(x + 1, y);
            }

            double dx1 = xFrac * xFrac + adjYf * adjYf;
            double dx2 = xFracI * xFracI + yFracI * yFracI;
            double dx3 = xFracI * xFracI + yFrac * yFrac;

            if (dx2 < dx1 && dx2 < dx3)
            {
                return new Hex(x + 1, y + 1);
            }
            else if (dx3 < dx1 && dx3 < dx2)
            {
                return new Hex(x + 1, y);
            }
            
            // Used when neither dx2 nor dx3 is strictly smallest.
            return new Hex(x, y);
        }
        #endregion

        public static Vector2 WorldPosToUV(Vector3 pos, float hScale, float vScale)
        {
            return new Vector2(pos.x * hScale, pos.z * vScale);
        }
    }
}
