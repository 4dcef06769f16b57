/*
 * Mesh source that adds a color to each vertex and builds axis-aligned textured quads centred on
 * hex positions. The public PushQuad overloads work out half-extents, optionally scaled, and the
 * private one appends four vertices and six indices. Because indices are offset by the current
 * vertex count, many quads can share one mesh. Colors grows in step with the vertices, is cleared
 * with the other buffers and is written as colors32.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Terrain
{
	internal class TacticalMeshSource : MeshSource
	{
		public List<Color32> Colors;

		public TacticalMeshSource()
		{
			Colors = new List<Color32>();
		}

		protected override void Apply(Mesh mesh)
		{
			base.Apply(mesh);
			// Colors must hold one entry per vertex, which PushVertex keeps true by adding both
			// together.
			mesh.colors32 = Colors.ToArray();
		}

		protected override void ClearBuffers()
		{
			base.ClearBuffers();
			Colors.Clear();
		}

		public void PushQuad(Hex field, Color color, float edgeLength, Rect texRect)
		{
			float deltaX = edgeLength;
			// HALF_SQRT_3 is √3/2. A hex of edge e has height e·√3, so the quad spans 2e × e·√3.
			// With e = 1 that is 2 × 1.732. The negative sign makes the corners run clockwise seen
			// from above, so the face points up.
			float deltaZ = -edgeLength * HexGrid.HALF_SQRT_3;

			PushQuad(HexGrid.HexToWorldPos(field, edgeLength), color, texRect, edgeLength, deltaX, deltaZ);
		}

		public void PushQuad(Hex field, Color color, float edgeLength, Rect texRect, Vector2 scale)
		{
			float deltaX = edgeLength * scale.x;
			// Scale stretches the half-extents. Edge 1 with scale (2, 1) gives a half-width of 2
			// and a deltaZ of -0.866.
			float deltaZ = -edgeLength * HexGrid.HALF_SQRT_3 * scale.y;

			PushQuad(HexGrid.HexToWorldPos(field, edgeLength), color, texRect, edgeLength, deltaX, deltaZ);
		}

		private void PushQuad(Vector3 pos, Color color, Rect uvRect, float edgeLength, float deltaX, float deltaZ)
		{
			Reserve(4);

			// The index is read before pushing, so the triangles point at this quad's four
			// vertices. The second quad uses 4 to 7.
			var vertIdx = Vertices.Count;

			// With deltaZ negative, the first two corners lie on the +z side and take uvRect.yMax.
			// For edge 1 at the origin the first corner is (-1, 0, 0.866) and the third is (1, 0,
			// -0.866).
			PushVertex(new Vector3(pos.x - deltaX, pos.y, pos.z - deltaZ), new Vector2(uvRect.xMin, uvRect.yMax), color);
			PushVertex(new Vector3(pos.x + deltaX, pos.y, pos.z - deltaZ), new Vector2(uvRect.xMax, uvRect.yMax), color);
			PushVertex(new Vector3(pos.x + deltaX, pos.y, pos.z + deltaZ), new Vector2(uvRect.xMax, uvRect.yMin), color);
			PushVertex(new Vector3(pos.x - deltaX, pos.y, pos.z + deltaZ), new Vector2(uvRect.xMin, uvRect.yMin), color);

			Triangles.Add(vertIdx);
			Triangles.Add(vertIdx + 1);
			Triangles.Add(vertIdx + 2);
			Triangles.Add(vertIdx);
			Triangles.Add(vertIdx + 2);
			Triangles.Add(vertIdx + 3);
		}

		private void PushVertex(Vector3 vtx, Vector2 uv, Color32 color)
		{
			Vertices.Add(vtx);
			UVs.Add(uv);
			Colors.Add(color);
			Normals.Add(Vector3.up);
			Tangents.Add(new Vector4(1, 0, 0, 1));
		}
	}
}
