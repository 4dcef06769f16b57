/*
 * Builds a mesh of flat hexagons for highlighting fields. Each hex is pushed as a centre vertex
 * plus six corner vertices fanned into six triangles. Every vertex also gets a second UV entry
 * whose x holds a per-hex delay, and Apply writes that channel into the mesh. ClearBuffers empties
 * it together with the vertices, so the two lists stay the same length.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    internal class HighlightHexMeshSource : MeshSource
    {
        private List<Vector2> UV1s;

        public HighlightHexMeshSource() : base()
        {
            Name = "HightlightHexMeshSource";
            UV1s = new List<Vector2>();
        }

        protected override void Apply(Mesh mesh)
        {
            base.Apply(mesh);
            mesh.uv1 = UV1s.ToArray();
        }

        protected override void ClearBuffers()
        {
            base.ClearBuffers();
            Vertices.Clear();
            UV1s.Clear();
        }

        public void PushHex(Hex field, Vector2 uvPos, int dir, float edgeLength, float uvEdgeLength)
        {
            // Converts the hex to a world position with the given edge length and uses a delay of
            // 0.
            PushHex(HexGrid.HexToWorldPos(field, edgeLength), uvPos, dir, edgeLength, uvEdgeLength, 0.0f);
        }

        public void PushHex(Hex field, Vector2 uvPos, int dir, float edgeLength, float uvEdgeLength, float delay)
        {
            PushHex(HexGrid.HexToWorldPos(field, edgeLength), uvPos, dir, edgeLength, uvEdgeLength, delay);
        }

        public void PushHex(Vector3 pos, Vector2 uvPos, int dir, float edgeLength, float uvEdgeLength, float delay)
        {
            Reserve(7);
            // Each hex adds seven vertices: the centre at index0 and the corners at index0 + 1 to
            // index0 + 6.
            var index0 = Vertices.Count;
            Vertices.Add(pos);
            UVs.Add(uvPos);
            UV1s.Add(new Vector2(delay, 0.0f));
            Normals.Add(Vector3.up);
            Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
            for (var i = 0; i < 6; i++)
            {
                var corner = pos + edgeLength * HexGrid.CORNERS[i];
                Vertices.Add(corner);
                // Shifts which corner supplies the UV by dir steps; for example, with dir 2,
                // corner 0 takes the UV of corner 4, since (0 + 6 - 2) % 6 is 4.
                var cI = (i + 6 - dir) % 6;
                UVs.Add(uvPos + uvEdgeLength * new Vector2(HexGrid.CORNERS[cI].x, HexGrid.CORNERS[cI].z));
                UV1s.Add(new Vector2(delay, 0.0f));
                Normals.Add(Vector3.up);
                Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));

                var o = (i + 1);
                Triangles.Add(index0);
                Triangles.Add(index0 + o);
                // Closes the fan: for i = 5, o is 6 and the third index wraps to index0 + 1, the
                // first corner.
                Triangles.Add(index0 + o + 1 - (o >= 6 ? 6 : 0));
            }
        }
    }
}
