/*
 * Appends hex-based geometry to MeshSource's vertex, UV, normal, tangent and triangle lists. Every
 * vertex faces up with a +x tangent, and its UV x carries a blend factor: 1 where the surface is
 * opaque, 0 where it fades out. BuildMatMesh clears the source, builds a rectangular frame around
 * a hex range, flushes, and returns the first mesh. PushHex and PushTransition only append,
 * without clearing or flushing.
 */
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Terrain
{
	class FadingHexMeshSource : MeshSource
	{

		public FadingHexMeshSource()
        {

		}

        /// <summary>
        /// Builds three nested rectangles of four vertices each. The inner one is inset by one unit
        /// with blend 0, the middle one traces the hex range's outer corners, and the outer one is
        /// grown by width hexes. The range's interior is left empty.
        /// </summary>
        public Mesh BuildMatMesh(Hex topLeft, Hex bottomRight, int width)
        {
            Clear();

            Reserve(12);
            
			Vector3 extraX = new Vector3(1.0f, 0.0f, 0.0f);
            Vector3 extraY = new Vector3(0.0f, 0.0f, -1.0f);
			Vector3 topLeftCorner = HexGrid.HexToWorldPos(topLeft, 1f) + new Vector3(-0.5f, 0.0f, 0.0f);
            Vector3 topRightCorner = HexGrid.HexToWorldPos(bottomRight.X, topLeft.Y, 1f) + new Vector3(0.5f, 0.0f, 0.0f);
            // HALF_SQRT_3 is sqrt(3)/2, the half height of a hex with edge length 1.
            Vector3 bottomRightCorner = HexGrid.HexToWorldPos(bottomRight, 1f) + new Vector3(0.5f, 0.0f, -HexGrid.HALF_SQRT_3);
            Vector3 bottomLeftCorner = HexGrid.HexToWorldPos(topLeft.X, bottomRight.Y, 1f) + new Vector3(-0.5f, 0.0f, -HexGrid.HALF_SQRT_3);

            // When bottomRight is a low hex, both bottom corners drop a further half hex height in
            // -z.
            if (bottomRight.IsLow)
            {
                bottomRightCorner += new Vector3(0f, 0f, -HexGrid.HALF_SQRT_3);
                bottomLeftCorner += new Vector3(0f, 0f, -HexGrid.HALF_SQRT_3);
            }

			PushVertex(topLeftCorner + extraX + extraY, 0f);
			PushVertex(topRightCorner - extraX + extraY, 0f);
			PushVertex(bottomRightCorner - extraX - extraY, 0f);
			PushVertex(bottomLeftCorner + extraX - extraY, 0f);
			PushVertex(topLeftCorner);
			PushVertex(topRightCorner);
            PushVertex(bottomRightCorner);
            PushVertex(bottomLeftCorner);

            topLeft.X -= width;
            topLeft.Y -= width;
            bottomRight.X += width;
            bottomRight.Y += width;

            PushVertex(HexGrid.HexToWorldPos(topLeft, 1f));
            PushVertex(HexGrid.HexToWorldPos(bottomRight.X, topLeft.Y, 1f));
            PushVertex(HexGrid.HexToWorldPos(bottomRight, 1f));
            PushVertex(HexGrid.HexToWorldPos(topLeft.X, bottomRight.Y, 1f));

            // Each of the 8 steps joins vertex i of one ring to the ring outside it with two
            // triangles. At i % 4 == 3 the index wraps back 4 to close the loop: i=3 gives (3,7,4)
            // and (3,4,0), and i=7 gives (7,11,8) and (7,8,4).
            for (int i = 0; i < 8; i++)
            {
                int sub = (i % 4 == 3) ? 4 : 0;
                Triangles.Add(i); Triangles.Add(i + 4); Triangles.Add((i + 5) - sub);
                Triangles.Add(i); Triangles.Add((i + 5) - sub); Triangles.Add((i + 1) - sub);
            }
         
            Flush();

            return Meshes[0];
        }

        public void PushHex(Hex field, Vector2 uvPos, float edgeLength)
        {
            PushHex(HexGrid.HexToWorldPos(field, edgeLength), uvPos, edgeLength);
        }

        private void PushVertex(Vector3 vtx, float blendFactor)
        {
            Vertices.Add(vtx);
            UVs.Add(new Vector2(blendFactor, 0f));
            Normals.Add(Vector3.up);
            Tangents.Add(new Vector4(1f, 0, 0, 1f));
        }

        private void PushVertex(Vector3 vtx)
        {
            Vertices.Add(vtx);
            UVs.Add(Vector2.one);
            Normals.Add(Vector3.up);
            Tangents.Add(new Vector4(1f, 0, 0, 1f));
        }

        /// <summary>
        /// Emits a fan of 7 vertices (the centre, then six corners) and six triangles. Precedence
        /// makes baseIdx + idx1 % 6 + 1 equal to baseIdx + (idx1 % 6) + 1, so at i=5 the last
        /// triangle closes back to corner 1.
        /// </summary>
        public void PushHex(Vector3 pos, Vector2 uvPos, float edgeLength)
        {
            Reserve(7);

            int baseIdx = Vertices.Count;

            PushVertex(pos);

            for (int i = 0; i < 6; i++)
            {
                Vector3 pos1 = pos + edgeLength * HexGrid.CORNERS[i];

                PushVertex(pos1);

                int idx1 = i + 1;
                Triangles.Add(baseIdx); Triangles.Add(baseIdx + idx1); Triangles.Add(baseIdx + idx1 % 6 + 1);
            }
        }

        /// <summary>
        /// Emits 5 vertices and 3 triangles along the edge between corners edgeDir and edgeDir+1
        /// (mod 6, so edge 5 uses corners 5 and 0). The end vertices sit on those corners with
        /// blend 1. The middle vertex lies 0.55*(edgeLength+overlap)*(dir1+dir2) from the centre. A
        /// wide side pushes its outer vertex straight out by overlap; a narrow side slides it along
        /// the edge by overlap + 0.15*edgeLength. edgeDir must cast to 0..5 to index CORNERS.
        /// </summary>
        public void PushTransition(Hex field, SegmentDirection edgeDir, float edgeLength, float overlap, bool leftWide, bool rightWide)
        {
            Reserve(5);
            int baseIdx = Vertices.Count;

            Vector3 center = HexGrid.HexToWorldPos(field, edgeLength);
            Vector3 dir1 = HexGrid.CORNERS[(int)edgeDir];
            Vector3 dir2 = HexGrid.CORNERS[((int)edgeDir + 1) % 6];

            Vector3 pos0 = center + edgeLength * dir1;
            PushVertex(pos0, 1f);

            if (leftWide)
                pos0 = center + (edgeLength + overlap) * dir1;
            else
                pos0 = center + edgeLength * dir1 + (overlap + edgeLength * 0.15f) * dir2;

            PushVertex(pos0, 0f);

            pos0 = center + (edgeLength + overlap) * 0.55f * (dir1 + dir2);
            PushVertex(pos0, 0f);

            if (rightWide)
                pos0 = center + (edgeLength + overlap) * dir2;
            else
                pos0 = center + edgeLength * dir2 + (overlap + edgeLength * 0.15f) * dir1;

            PushVertex(pos0, 0f);

            pos0 = center + edgeLength * dir2;
            PushVertex(pos0, 1f);

            Triangles.Add(baseIdx); Triangles.Add(baseIdx + 1); Triangles.Add(baseIdx + 2);
            Triangles.Add(baseIdx); Triangles.Add(baseIdx + 2); Triangles.Add(baseIdx + 4);
            Triangles.Add(baseIdx + 2); Triangles.Add(baseIdx + 3); Triangles.Add(baseIdx + 4);
        }
	}
}
