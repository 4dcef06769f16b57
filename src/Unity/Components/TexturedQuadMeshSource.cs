/*
 * Builds one textured quad whose corners sit at the world positions of two hex corners, at edge
 * length 1. The UVs stretch the whole texture over it, with v = 1 along the top row.
 */
using UnityEngine;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.Terrain;

namespace GalsaNia.BW.Game.Unity.Components
{
	class TexturedQuadMeshSource : MeshSource
	{

		public TexturedQuadMeshSource()
		{
		}

		public Mesh BuildQuadMesh(Hex topLeft, Hex bottomRight)
		{
			// Earlier buffers are cleared, so the returned mesh holds only this quad.
			Clear();
			Reserve(4);

			var topLeftPos = HexGrid.HexToWorldPos(topLeft, 1.0f);
			var topRightPos = HexGrid.HexToWorldPos(bottomRight.X, topLeft.Y, 1.0f);
			var bottomRightPos = HexGrid.HexToWorldPos(bottomRight, 1.0f);
			var bottomLeftPos = HexGrid.HexToWorldPos(topLeft.X, bottomRight.Y, 1.0f);
			if (bottomRight.IsLow)
			{
				// Subtracting a negative z adds √3/2 to the bottom corners' z, which is half a hex
				// height at edge length 1.
				bottomRightPos -= new Vector3(0, 0, -HexGrid.HALF_SQRT_3);
				bottomLeftPos -= new Vector3(0, 0, -HexGrid.HALF_SQRT_3);
			}

			PushVertex(topLeftPos, new Vector2(0, 1));
			PushVertex(topRightPos, new Vector2(1, 1));
			PushVertex(bottomRightPos, new Vector2(1, 0));
			PushVertex(bottomLeftPos, new Vector2(0, 0));

			// Two triangles, 0-1-2 and 0-2-3, share the diagonal from vertex 0 to vertex 2.
			Triangles.Add(0);
			Triangles.Add(1);
			Triangles.Add(2);
			Triangles.Add(0);
			Triangles.Add(2);
			Triangles.Add(3);

			Flush();

			return Meshes[0];
		}

		private void PushVertex(Vector3 vtx, Vector2 uv)
		{
			Vertices.Add(vtx);
			UVs.Add(uv);
			Normals.Add(Vector3.up);
			Tangents.Add(new Vector4(1, 0, 0, 1));
		}
	}
}
