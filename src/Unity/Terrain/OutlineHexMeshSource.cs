/*
 * Builds vertex-coloured hex meshes on top of MeshSource's buffers. PushHex adds a filled hex that
 * fades from coloured corners to a transparent centre, and PushOutline adds fading triangles along
 * the border of a set of hexes. PushVertex appends to every per-vertex list together so their
 * indices stay aligned, and Apply copies the extra Colors list into the mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Terrain {
    /// <summary>
    ///   Creates mesh which outlines a terrain-hex which is not visited.
    /// </summary>
    class OutlineHexMeshSource : MeshSource {
        public List<Color32> Colors;

        public OutlineHexMeshSource() {
            Name = "OutlineHexMeshSource";
            Colors = new List<Color32>();
        }

        protected override void Apply(Mesh mesh) {
            base.Apply(mesh);
            mesh.colors32 = Colors.ToArray();
        }

        /// <summary>
        /// Colors is cleared along with the base buffers so that its length keeps matching
        /// Vertices.
        /// </summary>
        protected override void ClearBuffers() {
            base.ClearBuffers();
            Colors.Clear();
        }

        public void PushHex(Hex field, Color color, float edgeLength) {

            // Seven vertices: the centre plus six corners. The fan uses idx as the centre, and for
            // i = 5, k is 6 and (6 % 6) + 1 is 1, so the last triangle closes back to the first
            // corner.
            Reserve(7);
            int idx = Vertices.Count;
            Vector3 center = HexGrid.HexToWorldPos(field, edgeLength);
            Color c = color;
            c.a = 0;
            PushVertex(center, c);
            for (int i = 0; i < 6; i++) {
                Vector3 corner = center + edgeLength * HexGrid.CORNERS[(int) i];
                PushVertex(corner, color);
                int k = i + 1;
                Triangles.Add(idx);
                Triangles.Add(idx + k);
                Triangles.Add(idx + ((k % 6) + 1));
            }
        }

        private void PushVertex(Vector3 vtx, Color32 color) {
            Vertices.Add(vtx);
            UVs.Add(Vector2.zero);
            Colors.Add(color);
            Normals.Add(Vector3.up);
            Tangents.Add(new Vector4(1, 0, 0, 1));
        }

        public void PushOutline(Hex origin, IEnumerable<Hex> fields, Color color, float edgeLength) {
            Color c = color;
            c.a = 0;
            foreach (Hex hex in fields) {
                for (int i = 0; i < 6; i++) {
                    SegmentDirection dir = (SegmentDirection) i;
                    // A border edge gets a triangle with both outer corners coloured. A
                    // neighbouring segment of the same hex that is not a border gets a triangle
                    // coloured only at the shared corner, so the line fades out at its ends
                    // instead of stopping sharply.
                    if (IsOutline(fields, origin, hex, dir)) {
                        var seg = new HexSegment(hex, dir);
                        Reserve(3);
                        PushSegment(seg, edgeLength, color, color, c);
                        if (!IsOutline(fields, origin, hex, seg.NextCCW.Dir)) {
                            Reserve(3);
                            PushSegment(seg.NextCCW, edgeLength, c, color, c);
                        }
                        if (!IsOutline(fields, origin, hex, seg.NextCW.Dir)) {
                            Reserve(3);
                            PushSegment(seg.NextCW, edgeLength, color, c, c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An edge counts as border when the hex across it is not in fields, and an edge whose
        /// counterpart is the same hex never counts; Contains walks fields on every check.
        /// </summary>
        private bool IsOutline(IEnumerable<Hex> fields, Hex origin, Hex hex, SegmentDirection dir) {
            var seg = new HexSegment(hex, dir);
            Hex otherHex = seg.Counterpart.Hex;
            return otherHex != hex && !fields.Contains(otherHex);
        }

        private void PushSegment(HexSegment seg, float edgeLength, Color32 colorCCW,
          Color32 colorCW, Color32 colorCenter) {
            // The triangle's indices are the three new vertices in the order they were pushed:
            // centre, counter-clockwise corner, then clockwise corner.
            int idx = Vertices.Count;
            Vector3 center = HexGrid.HexToWorldPos(seg, edgeLength);
            PushVertex(center, colorCenter);
            PushVertex(center + edgeLength * seg.CornerCCW.Vector(), colorCCW);
            PushVertex(center + edgeLength * seg.CornerCW.Vector(), colorCW);
            for (int i = 0; i < 3; i++) {
                Triangles.Add(idx + i);
            }
        }
    }
}
