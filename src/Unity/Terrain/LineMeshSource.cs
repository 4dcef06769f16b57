/*
 * Builds flat quad strips for drawing lines into a mesh and adds a per-vertex color buffer to the
 * MeshSource buffers. PushLine turns a segment into a rectangle lying on the horizontal plane,
 * made of two triangles over four vertices. PushHexLine first converts hex coordinates to world
 * positions. Colors is cleared and written to the mesh alongside the base buffers, and PushVertex
 * grows it with Vertices, so the two stay the same length.
 */
using System.Collections.Generic;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    class LineMeshSource : MeshSource
    {
        public List<Color32> Colors;

        public LineMeshSource()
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

        public void PushHexLine(Hex start, Hex end, Color color, float linewidth, float edgeLength)
        {
            Vector3 start_v = HexGrid.HexToWorldPos(start, edgeLength),
                    end_v = HexGrid.HexToWorldPos(end, edgeLength);
            PushLine(start_v, end_v, color, linewidth);
        }

        public void PushLine(Vector3 start, Vector3 end, Color color, float linewidth)
        {
            // Crossing the segment with up gives a horizontal perpendicular, which is scaled to
            // half the width. From (0,0,0) to (0,0,2) with width 1, the cross gives (-2,0,0),
            // scaled to (-0.5,0,0), so the corners sit at x = ±0.5.
            Vector3 start2end = end - start,
                    left = Vector3.Cross(start2end, Vector3.up);
            left.y = 0;
            left *= 0.5f * linewidth / left.magnitude;

            Reserve(4);
            // Read after Reserve, which may flush and clear the buffers.
            int start_idx = Vertices.Count;
            PushVertex(start - left, color);
            PushVertex(start + left, color);
            PushVertex(end + left, color);
            PushVertex(end - left, color);
            // Triangles 0-1-2 and 0-2-3 split the quad along its diagonal from the first start
            // corner to the first end corner.
            Triangles.Add(start_idx + 0);
            Triangles.Add(start_idx + 1);
            Triangles.Add(start_idx + 2);
            Triangles.Add(start_idx + 0);
            Triangles.Add(start_idx + 2);
            Triangles.Add(start_idx + 3);
        }

        /// <summary>
        /// Every vertex gets a zero UV, an up normal and a fixed tangent so all buffers grow in
        /// step with Vertices.
        /// </summary>
        private void PushVertex(Vector3 vtx, Color32 color)
        {
            Vertices.Add(vtx);
            UVs.Add(Vector2.zero);
            Colors.Add(color);
            Normals.Add(Vector3.up);
            Tangents.Add(new Vector4(1f, 0, 0, 1f));
        }
    }
}
