/*
 * Extends MeshSource with per-vertex colors and adds helpers that push flat quads and hexagons
 * with upward normals for map hexes. Colors is filled in step with the base vertex buffers,
 * cleared with them, and copied into the mesh's colors32 when the mesh is applied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    public class ColorHexMeshSource : MeshSource
    {
        public List<Color32> Colors;

        public ColorHexMeshSource()
            : base()
        {
            Colors = new List<Color32>();
        }

        protected override void Apply(Mesh mesh)
        {
            base.Apply(mesh);
            mesh.colors32 = Colors.ToArray();
        }

        protected override void ClearBuffers()
        {
            base.ClearBuffers();
            Colors.Clear();
        }

        /// <summary>
        /// Builds an axis-aligned square of side 2 × edgeLength × sizeScale centered on the hex,
        /// split into two triangles. For example, edge 1 and scale 0.5 give a 1 by 1 square.
        /// </summary>
        public void PushQuad(Core.Hex field, Color color, float edgeLength, float sizeScale = 1)
        {
            var center = HexGrid.HexToWorldPos(field, edgeLength);
            float ex = edgeLength * sizeScale;
            float ez = -edgeLength * sizeScale;

            Reserve(4);
            // Read after Reserve, which may flush and clear the buffers, and before pushing, so
            // the indices are relative to this quad's first vertex.
            int i0 = Vertices.Count;
            PushVertex(new Vector3(center.x - ex, center.y, center.z - ez), color);
            PushVertex(new Vector3(center.x + ex, center.y, center.z - ez), color);
            PushVertex(new Vector3(center.x + ex, center.y, center.z + ez), color);
            PushVertex(new Vector3(center.x - ex, center.y, center.z + ez), color);

            Triangles.Add(i0 + 0);
            Triangles.Add(i0 + 1);
            Triangles.Add(i0 + 2);
            Triangles.Add(i0 + 0);
            Triangles.Add(i0 + 2);
            Triangles.Add(i0 + 3);
        }

        /// <summary>
        /// Pushes the center plus six corners as a triangle fan. The third index wraps: for i = 5,
        /// i1 = 6 and 6 % 6 + 1 = 1, so the last triangle closes on the first corner. Only the
        /// corners are scaled by sizeScale.
        /// </summary>
        public void PushHex(Core.Hex field, Color color, float edgeLength, float sizeScale = 1)
        {
            Reserve(7);

            int i0 = Vertices.Count;
            var center = HexGrid.HexToWorldPos(field, edgeLength);
            PushVertex(center, color);
            for (int i = 0; i < 6; i++)
            {
                var v = center + (edgeLength * sizeScale) * HexGrid.CORNERS[i];
                PushVertex(v, color);
                int i1 = i + 1;

                Triangles.Add(i0);
                Triangles.Add(i0 + i1);
                Triangles.Add(i0 + i1 % (6) + 1);
            }
        }

        /// <summary>
        /// Gives every vertex a zero UV, an up normal and a fixed tangent, keeping all buffers the
        /// same length.
        /// </summary>
        void PushVertex(Vector3 vtx, Color32 color)
        {
            Vertices.Add(vtx);
            UVs.Add(Vector2.zero);
            Colors.Add(color);
            Normals.Add(Vector3.up);
            Tangents.Add(new Vector4(1, 0, 0, 1));
        }
    }
}
