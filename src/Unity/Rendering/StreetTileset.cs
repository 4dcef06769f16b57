/*
 * Builds a 64-entry lookup from a six-bit street mask to a UV and a rotation. Each of 13 base
 * masks is given the centre of one 256-pixel cell in a 4x4 grid on a 1024 texture. CalcUVs rotates
 * the mask six times, so every rotated variant shares that cell.
 */
#region Using Directives

using GalsaNia.BW.Game.Core.Layers;
using UnityEngine;

#endregion

namespace GalsaNia.BW.Game.Unity.Rendering {

    public class StreetTileset {
        
        public struct StreetTile {
            
            public Vector2 Uv;
            
            public int Rotation;
            
            public StreetTile(Vector2 uv, int rotation)
            {
                Rotation = rotation;
                Uv = uv;
            }

        }

        private StreetTile[] _streetTiles;

        public StreetTileset()
        {
            _streetTiles = new StreetTile[64];
            CalcUVs(1, 0, 0);
            CalcUVs(3, 1, 0);
            CalcUVs(5, 2, 0);
            CalcUVs(9, 3, 0);
            CalcUVs(7, 0, 1);
            CalcUVs(11, 1, 1);
            CalcUVs(13, 2, 1);
            CalcUVs(15, 3, 1);
            CalcUVs(21, 0, 2);
            CalcUVs(27, 1, 2);
            CalcUVs(29, 2, 2);
            CalcUVs(31, 3, 2);
            CalcUVs(63, 0, 3);
        }

        private void CalcUVs(int streetFlags, float x, float y)
        {
            Vector2 uvOffset = new Vector2((x * 256 + 128f) / 1024f, 1 - (y * 256 + 128f) / 1024f);

            for (int r = 0; r < 6; ++r) {
                _streetTiles[streetFlags] = new StreetTile(uvOffset, (6 - r) % 6);
                // Rotates the six bits right by one, moving bit 0 to bit 5, so mask 3 becomes 33.
                // The stored rotations run 0, 5, 4, 3, 2, 1.
                streetFlags = ((streetFlags & 62) >> 1) | ((streetFlags & 1) << 5);
            }
        }

        public StreetTile GetStreetTile(StreetLayer streets, Core.Hex field) {
            return _streetTiles[streets.GetFlags(field)];
        }

    }

}
