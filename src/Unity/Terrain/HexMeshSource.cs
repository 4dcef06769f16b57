/*
 * Builds terrain geometry hex by hex into MeshSource's buffers and adds a second UV channel fixed
 * at (1, 0) for every vertex. PushHex marks each of the six segments complex when the topography
 * reports the segment or its counterpart as complex. A hex with no complex segment becomes a
 * seven-vertex flat fan. Otherwise each segment is pushed either as one flat triangle or as a
 * ten-vertex subdivided patch. The exact vertex count is reserved before pushing, so all of a
 * hex's vertices land in the same mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    class HexMeshSource : MeshSource
    {
        public HexMeshSource(MapTopography topography)
        {
            // The extra UV list lives here; ClearBuffers and Apply below extend the base versions
            // to clear it and copy it to uv1.
            UV1s = new List<Vector2>();
            _topo = topography;
        }

        protected override void ClearBuffers()
        {
            base.ClearBuffers();
            UV1s.Clear();
        }

        protected override void Apply(Mesh mesh)
        {
            base.Apply(mesh);
            mesh.uv1 = UV1s.ToArray();
        }

        public void PushHex(HexField field, float edgeLength, float textureWorldUnits)
        {
            int cplx = 0;
            for (int i = 0; i < 6; i++)
            {
                var seg = new HexSegment(field, (SegmentDirection)i);
                // Checking both sides of the shared edge lets neighbouring hexes reach the same
                // answer for their common border.
                bool complex = _topo.IsComplex(seg) || _topo.IsComplex(seg.Counterpart);
                _complexity[i] = complex;
                if (complex) cplx++;
            }

            if (cplx == 0)
            {
                Reserve(7);
                PushFlatHex(field, edgeLength, textureWorldUnits);
                return;
            }

            // Complex segments need 10 vertices and simple ones 3; for example, two complex and
            // four simple segments reserve 2*10 + 4*3 = 32.
            int vtxCnt = 0;
            for (int i = 0; i < 6; i++)
            {
                vtxCnt += _complexity[i] ? 10 : 3;
            }

            Reserve(vtxCnt);
            for (int i = 0; i < 6; i++)
            {
                var seg = new HexSegment(field, (SegmentDirection)i);
                if (_complexity[i])
                {
                    PushSegment(seg, edgeLength, textureWorldUnits);
                }
                else
                {
                    PushSimpleSegment(seg, edgeLength, textureWorldUnits);
                }
            }
        }

        void PushFlatHex(HexField field, float edgeLength, float textureWorldUnits)
        {
            // All seven vertices take the centre height, so the fan is level. Heights are in
            // edge-length units, hence the multiplication by edgeLength.
            var corner = new HexCorner(field, CornerDirection.Center);
            float height = _topo.GetHeight(corner);
            Vector3 p = HexGrid.HexToWorldPos(field, edgeLength);
            p.y = height * edgeLength;
            float worldReferenceScale = 1.0f / textureWorldUnits;
            int tri = Vertices.Count;
            Vertices.Add(p);
            UVs.Add(HexGrid.WorldPosToUV(p, worldReferenceScale, worldReferenceScale));
            UV1s.Add(new Vector2(1f, 0f));
            Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
            Normals.Add(Vector3.up);
            for (int i = 0; i < 6; i++)
            {
                Vector3 v = p + edgeLength * HexGrid.CORNERS[i];
                Vertices.Add(v);
                UVs.Add(HexGrid.WorldPosToUV(v, worldReferenceScale, worldReferenceScale));
                UV1s.Add(new Vector2(1f, 0f));
                Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
                Normals.Add(Vector3.up);

                // Triangle i joins the centre with corners i + 1 and i + 2, wrapping by modulo;
                // for example, i = 5 gives tri, tri + 6, tri + 1, which closes the fan.
                int next = i + 1;
                Triangles.Add(tri);
                Triangles.Add(tri + next);
                Triangles.Add(tri + (next % 6) + 1);
            }
        }

        /// <summary>
        /// Emits one triangle from the segment position to its two outer corners, raised by the
        /// centre corner's height and given up normals.
        /// </summary>
        private void PushSimpleSegment(HexSegment seg, float edgeLength, float textureWorldUnits)
        {
            int tri = Vertices.Count;

            float worldReferenceScale = 1.0f / textureWorldUnits;

            float height = _topo.GetHeight(seg.CornerCenter);
            Vector3 pos = HexGrid.HexToWorldPos(seg, edgeLength) + new Vector3(0, height * edgeLength, 0);

            PushVtx(pos, worldReferenceScale);
            PushVtx(pos + edgeLength * seg.CornerCCW.Vector(), worldReferenceScale);
            PushVtx(pos + edgeLength * seg.CornerCW.Vector(), worldReferenceScale);

            // Normals are added here because PushVtx leaves them out.
            for (int i = 0; i < 3; i++)
            {
                Triangles.Add(tri + i);
                Normals.Add(Vector3.up);
            }
        }

        /// <summary>
        /// Lays out ten vertices in four rows from the centre to the outer edge: the centre, two
        /// points a third along each corner direction, a bulged middle row, and the outer edge
        /// split into thirds between the two corners.
        /// </summary>
        private void PushSegment(HexSegment seg, float edgeLength, float textureWorldUnits)
        {
            float center = _topo.GetHeight(seg.CornerCenter);
            float ccw = _topo.GetHeight(seg.CornerCCW);
            float cw = _topo.GetHeight(seg.CornerCW);

            var segmentPos = HexGrid.HexToWorldPos(seg, edgeLength);
            float worldReferenceScale = 1.0f / textureWorldUnits;

            int tri = Vertices.Count;
            var localCntr = segmentPos + new Vector3(0, center * edgeLength, 0);
            // Corner offsets hold heights relative to the centre; for example, centre 1, ccw 3 and
            // edgeLength 2 put the CCW corner 4 above localCntr, at 6 = 3 * 2.
            var localCCW = edgeLength * seg.CornerCCW.Vector() + new Vector3(0, (ccw - center) * edgeLength, 0);
            Vector3 ccwBulge = Vector3.up * _topo.GetCornerBonus(seg.CornerCCW) * edgeLength;
            var localCW = edgeLength * seg.CornerCW.Vector() + new Vector3(0, (cw - center) * edgeLength, 0);
            Vector3 cwBulge = Vector3.up * _topo.GetCornerBonus(seg.CornerCW) * edgeLength;
            var localPVtx = 0.5f * (localCCW + localCW);
            // For example, bonuses 1 and 0 with edgeLength 2 give bulges of 2 and 0, so the middle
            // vertex rises by 0.5 * 2 * 0.8 = 0.8.
            Vector3 pBulge = 0.5f * (ccwBulge + cwBulge) * 0.8f;
            var localCdiff = localCW - localCCW;

            // Every PushVtx is followed by exactly one normal, which keeps the normals
            // index-aligned with the vertices.
            PushVtx(localCntr, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg.CornerCenter));
            PushVtx(localCntr + 0.33f * localCCW, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, -1f, -1f));
            PushVtx(localCntr + 0.33f * localCW, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, 1f, -1f));

            PushVtx(localCntr + 0.66f * localCCW + ccwBulge, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, -1f, 0f));
            PushVtx(localCntr + 0.7f * localPVtx + pBulge, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, 0f, 0f));
            PushVtx(localCntr + 0.66f * localCW + cwBulge, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, 1f, 0f));

            PushVtx(localCntr + localCCW, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg.CornerCCW));
            PushVtx(localCntr + localCCW + 0.33f * localCdiff, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, 0, 1f));
            PushVtx(localCntr + localCCW + 0.66f * localCdiff, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg, 0f, 1f));

            PushVtx(localCntr + localCW, worldReferenceScale);
            Normals.Add(_topo.SampleNormal(seg.CornerCW));

            PushTriangleIndices(tri);
        }

        /// <summary>
        /// Writes nine triangles: four covering the centre and the band up to the middle row, and
        /// five linking the middle row to the outer edge.
        /// </summary>
        private void PushTriangleIndices(int tri)
        {
            // 0:C
            // 1:CCW
            // 2:CW
            // 3:CCW bulge
            // 4:CP bulge
            // 5:CW bulge
            // 6:CCW end

            // C - CCW - CW
            Triangles.Add(tri + 0);
            Triangles.Add(tri + 1);
            Triangles.Add(tri + 2);

            // CCW - blCCW - CP   / CP - blCCW - CCW
            Triangles.Add(tri + 1);
            Triangles.Add(tri + 3);
            Triangles.Add(tri + 4);
            // CCW - CP - CW      / CW - CP - CCW
            Triangles.Add(tri + 1);
            Triangles.Add(tri + 4);
            Triangles.Add(tri + 2);
            // CW - CP - blCW     / blCW - CP - CW
            Triangles.Add(tri + 2);
            Triangles.Add(tri + 4);
            Triangles.Add(tri + 5);

            // Vertices 7 and 8 are the edge points a third and two thirds of the way from the CCW
            // end (6) toward the CW end (9).
            Triangles.Add(tri + 3);
            Triangles.Add(tri + 6);
            Triangles.Add(tri + 7);
            Triangles.Add(tri + 3);
            Triangles.Add(tri + 7);
            Triangles.Add(tri + 4);
            Triangles.Add(tri + 4);
            Triangles.Add(tri + 7);
            Triangles.Add(tri + 8);
            Triangles.Add(tri + 4);
            Triangles.Add(tri + 8);
            Triangles.Add(tri + 5);
            Triangles.Add(tri + 5);
            Triangles.Add(tri + 8);
            Triangles.Add(tri + 9);

        }

        /// <summary>
        /// Pushes everything except a normal, so each caller must add exactly one normal per call.
        /// </summary>
        private void PushVtx(Vector3 vtx, float uvScale)
        {
            Vertices.Add(vtx);
            UVs.Add(HexGrid.WorldPosToUV(vtx, uvScale, uvScale));
            UV1s.Add(new Vector2(1f, 0f));
            Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
        }

        List<Vector2> UV1s;

        /// <summary>
        /// Scratch flags for the hex being pushed, overwritten on every PushHex call.
        /// </summary>
        bool[] _complexity = new bool[6];
        MapTopography _topo;

    }
}
