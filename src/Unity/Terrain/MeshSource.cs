/*
 * Accumulates vertex, UV, normal, tangent and triangle lists and cuts them into a series of Unity
 * meshes kept under a 65000-vertex cap. Subclasses call Reserve with a vertex count before
 * pushing, and if that would exceed the cap, the buffered data is first flushed into a new mesh.
 * Count, the indexer and GetEnumerator flush any pending data before reading, so the results
 * include the last partial batch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Terrain
{
    public class MeshSource
    {
        private const int VERTEX_CAP = 65000;

        static MeshSource()
        {
        }

        public MeshSource()
        {
            _meshSourceInstanceCounter++;
            Vertices = new List<Vector3>();
            UVs = new List<Vector2>();
            Normals = new List<Vector3>();
            Tangents = new List<Vector4>();
            Triangles = new List<int>();
        }

        protected virtual void Apply(Mesh mesh)
        {
            mesh.vertices = Vertices.ToArray();
            mesh.uv = UVs.ToArray();
            mesh.triangles = Triangles.ToArray();
            mesh.normals = Normals.ToArray();
            mesh.tangents = Tangents.ToArray();
            mesh.RecalculateBounds();
        }

        protected virtual void ClearBuffers()
        {
            Vertices.Clear();
            UVs.Clear();
            Normals.Clear();
            Tangents.Clear();
            Triangles.Clear();
        }

        public void Clear()
        {
            Meshes.Clear();
            ClearBuffers();
            _vtxPushCnt = 0;
        }

        protected void Reserve(int vtxCount)
        {
            // For example, with 64995 reserved, reserving 7 more flushes first and starts the new
            // batch at 7. A single reservation larger than the cap still goes into one buffer.
            if (_vtxPushCnt + vtxCount > VERTEX_CAP) Flush();
            _vtxPushCnt += vtxCount;
        }

        public void Flush()
        {
            if (_vtxPushCnt > 0)
            {
                // The reserved count is expected to match the vertices actually pushed; a mismatch
                // only logs a warning, and the mesh is still built.
                if (Vertices.Count != _vtxPushCnt)
                {
                    Debug.LogWarning("Vertices.Count is " + Vertices.Count + " but only " + _vtxPushCnt + " were reserved!");
                }
                _vtxPushCnt = 0;

                Mesh m = new Mesh();
                m.name = Name;
                Apply(m);
                Meshes.Add(m);
                ClearBuffers();
            }
        }

        public int Count
        {
            get
            {
                Flush();
                return Meshes.Count;
            }
        }

        public Mesh this[int i]
        {
            get
            {
                Flush();
                return Meshes[i];
            }
        }

        public IEnumerator<Mesh> GetEnumerator()
        {
            Flush();
            return Meshes.GetEnumerator();
        }

        public string Name { get; set; }

        protected List<Mesh> Meshes = new List<Mesh>();
        protected List<Vector3> Vertices;
        protected List<Vector2> UVs;
        protected List<Vector3> Normals;
        protected List<Vector4> Tangents;
        protected List<int> Triangles;

        private int _vtxPushCnt = 0;

        private static int _meshSourceInstanceCounter;
    }
}
