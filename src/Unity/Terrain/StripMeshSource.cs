/*
 * Builds a triangle strip one point at a time. The v texture coordinate alternates between 0 for
 * odd positions and 1 for even ones, and every point from the third on closes a triangle with the
 * two before it. Apply copies the lists into a Unity mesh as a triangle index list.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    public class StripMeshSource
    {
        public StripMeshSource(int segmentCount)
        {
            // These are capacities only; for example, 4 segments reserve 6 vertices and 36 index
            // slots.
            int vtxCnt = segmentCount + 2;
            int triCnt = segmentCount * 3;

            Vertices = new List<Vector3>(vtxCnt);
            UVs = new List<Vector2>(vtxCnt);
            Normals = new List<Vector3>(vtxCnt);
            Tangents = new List<Vector4>(vtxCnt);
            Triangles = new List<int>(3 * triCnt);
        }

        /// <param name="u"> The x coordinate on the UV mapping</param>
        public void PushPoint(Vector3 point, Vector3 normal, float u)
        {
            Vertices.Add(point);
            Normals.Add(normal);
            Tangents.Add(new Vector4(1.0f, 0.0f, 0.0f, 1.0f));
            // vtxIdx is the 1-based position of the new point; for example, the third point
            // (vtxIdx 3) forms triangle 0, 1, 2.
            int vtxIdx = Vertices.Count;
            switch (vtxIdx % 2)
            {
                case 1:
                    UVs.Add(new Vector2(u, 0.0f));
                    break;
                case 0:
                    UVs.Add(new Vector2(u, 1.0f));
                    break;
            }
            if (vtxIdx > 2)
            {
                // Winding flips on every other triangle so all faces keep the same orientation;
                // the fourth point gives 1, 3, 2.
                if (vtxIdx % 2 == 1)
                {
                    Triangles.Add(vtxIdx - 3);
                    Triangles.Add(vtxIdx - 2);
                    Triangles.Add(vtxIdx - 1);
                }
                else
                {
                    Triangles.Add(vtxIdx - 3);
                    Triangles.Add(vtxIdx - 1);
                    Triangles.Add(vtxIdx - 2);
                }
            }
        }

        public void Apply(Mesh mesh)
        {
            mesh.vertices = Vertices.ToArray();
            mesh.uv = UVs.ToArray();
            mesh.normals = Normals.ToArray();
            mesh.tangents = Tangents.ToArray();
            mesh.SetIndices(Triangles.ToArray(), MeshTopology.Triangles, 0);
            mesh.RecalculateBounds();
        }

        protected List<Vector3> Vertices;
        protected List<Vector2> UVs;
        protected List<Vector3> Normals;
        protected List<Vector4> Tangents;
        protected List<int> Triangles;
    }
}
