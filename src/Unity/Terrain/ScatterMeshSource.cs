/*
 * Builds a mesh of NumQuads textured quads scattered over one hex. Each quad's placement, size and
 * atlas cell come from Scrambler.Scramble of the hex coordinates and quad index. The quads lie on
 * a spiral out from the hex centre.
 */
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.MathUtils;
using UnityEngine;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Core.Resources;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    class ScatterMeshSource : MeshSource
    {
        public float MinSize = 0.8f;
        public float MaxSize = 1.2f;
        public int NumQuads = 20;
        public float Randomization = 0.5f;

        public ScatterMeshSource()
        {
        }

        public void PushHex(Hex field, float edgeLength, float overlap)
        {
            // Reserves four vertices per quad.
            Reserve(NumQuads * 4);
            Vector3 offset = new Vector3();
            Vector2 size = new Vector2(0.25f, 0.5f);
            Vector3 hexPos = HexGrid.HexToWorldPos(field, edgeLength);
            for (int i=0; i<NumQuads; i++)
            {
                float val = Scrambler.Scramble(field.X, field.Y, i);
                float rho = (float)i / (float)NumQuads;
                // The square root spreads quads evenly by area. For example, with NumQuads 20, i =
                // 5 gives rho 0.25 and half the full radius.
                float radius = (edgeLength + overlap)*(float)Math.Sqrt(rho);
                // The random share shrinks toward the rim, so outer quads tend toward MinSize.
                float mix = val * (1-rho);
                float outsize = MinSize * (1 - mix) + MaxSize * mix;
                // The angle advances one radian per quad, with val adding jitter scaled by
                // Randomization.
                float angle = i + Randomization * val;
                offset = new Vector3((float)Math.Sin(angle)*radius, 0, (float)Math.Cos(angle)*radius);
                int t = (int)(val * 8);
                // The cells form a 4 by 2 atlas of 0.25 by 0.5 cells. For example, t = 6 gives the
                // corner (0.5, 0.5).
                Vector2 pos0 = new Vector2(((t%4) / 4.0f), ((t/4) / 2.0f));
                // The quad is half as wide as it is tall.
                PushQuad(hexPos + offset, new Vector2(outsize * 0.5f, outsize), pos0, pos0 + size);                
            }
        }

        private void PushQuad(Vector3 pos, Vector2 size, Vector2 uv0, Vector2 uv1)
        {
            int firstVertex = Vertices.Count; 
            Vertices.Add(pos + new Vector3(-size.x * 0.5f, 0, 0));
            // The top edge is shifted forward in z by the height, so each quad leans back at 45
            // degrees.
            Vertices.Add(pos + new Vector3(-size.x * 0.5f, size.y, size.y * 1.0f));
            Vertices.Add(pos + new Vector3(+size.x * 0.5f, size.y, size.y * 1.0f));
            Vertices.Add(pos + new Vector3(+size.x * 0.5f, 0, 0));
            UVs.Add(uv0);
            UVs.Add(new Vector2(uv0.x, uv1.y));
            UVs.Add(uv1);
            UVs.Add(new Vector2(uv1.x, uv0.y));

            for (int i = 0; i < 4; ++i)
            {
                Normals.Add(new Vector3(0, 0, -1));            
                Tangents.Add(new Vector4(0, 1, 0, 1));            
            }

            // Two triangles, 0-1-2 and 0-2-3, share the diagonal from vertex 0 to vertex 2.
            Triangles.Add(firstVertex);
            Triangles.Add(firstVertex + 1);
            Triangles.Add(firstVertex + 2);
            Triangles.Add(firstVertex);
            Triangles.Add(firstVertex + 2);
            Triangles.Add(firstVertex + 3);
        }
    }
}
