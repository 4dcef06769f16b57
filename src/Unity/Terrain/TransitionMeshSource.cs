/*
 * Builds blend strips along hex edges into mesh buffers. Each PushTransition appends five vertices
 * on one edge of a field, lifted by Height. The blend factor is 1 at the two edge corners and 0 at
 * the three inner points, kept in UV1s alongside the base vertex lists. Apply writes UV1s to
 * mesh.uv1, and ClearBuffers empties it together with the base buffers, so every per-vertex list
 * stays the same length.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Terrain {
	public class TransitionMeshSource: MeshSource {
		public List<Vector2> UV1s;
		private float _height;
		public float Height {
			get { return _height; }
			set { _height = value; }
		}
		
		//	Construction
		public TransitionMeshSource() {
			UV1s = new List<Vector2>();
		}

		//	Mesh Overrides
		protected override void Apply(Mesh mesh) {
			base.Apply(mesh);
			mesh.uv1	= UV1s.ToArray();
		}

		protected override void ClearBuffers() {
			base.ClearBuffers();
			UV1s.Clear();
		}

		//	Private
		private void PushVertex(Vector3 vtx, float uvScale, float blendFactor) {
			Vertices.Add(vtx);
			// UVs are derived from the vertex's world position, scaled by uvScale on both axes.
			UVs.Add(HexGrid.WorldPosToUV(vtx, uvScale, uvScale));
			UV1s.Add(new Vector2(blendFactor, 0f));
			Normals.Add(Vector3.up);
			Tangents.Add(new Vector4(1f, 0f, 0f, 1f));
		}

		//	Public
		public void PushTransition(HexField field, SegmentDirection edgeDir, float edgeLength, float overlap, float textureWorldUnits, bool leftWide, bool rightWide) {
			Reserve(5);
			
			int vtxStart	= Vertices.Count;
			
			// E.g. a texture spanning 4 world units gives a uvScale of 0.25.
			float uvScale	= 1f/textureWorldUnits;

			Vector3 heightVec = new Vector3(0f, _height, 0f);
			Vector3 fieldPos	= HexGrid.HexToWorldPos((Hex)field, edgeLength) + heightVec;
			Vector3 edgeDisp	= HexGrid.CORNERS[(int)edgeDir];
			// The following corner, with index 5 wrapping to 0; the edge runs between these two
			// corners.
			Vector3 extDisp		= HexGrid.CORNERS[((int)edgeDir+1)%6];
			Vector3 edgePos	= fieldPos + edgeLength * edgeDisp;
			
			//	Edge Left
			Vector3 pos = edgePos;
			PushVertex(pos, uvScale, 1f);
			
			//	Inner Left
			if (leftWide) 
				pos = fieldPos + (edgeLength+overlap)*edgeDisp;
			else
				pos = fieldPos + edgeLength*edgeDisp + (overlap + edgeLength*0.15f)*extDisp;
			PushVertex(pos, uvScale, 0f);
			
			//	Inside
			pos = fieldPos + (edgeLength + overlap) * 0.55f * (edgeDisp + extDisp);
			PushVertex(pos, uvScale, 0f);
			
			//	Inner Right
			if (rightWide) 
				pos = fieldPos + (edgeLength+overlap)*extDisp;
			else
				pos = fieldPos + edgeLength*extDisp + (overlap + edgeLength*0.15f)*edgeDisp;
			PushVertex(pos, uvScale, 0f);
			
			// Edge Right
			pos = fieldPos + edgeLength * extDisp;
			PushVertex(pos, uvScale, 1f);
			
			//	Triangles
			Triangles.Add(vtxStart + 0);
			Triangles.Add(vtxStart + 1);
			Triangles.Add(vtxStart + 2);

			Triangles.Add(vtxStart + 0);
			Triangles.Add(vtxStart + 2);
			Triangles.Add(vtxStart + 4);

			Triangles.Add(vtxStart + 2);
			Triangles.Add(vtxStart + 3);
			Triangles.Add(vtxStart + 4);
		}
	}
}
