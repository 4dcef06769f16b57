/*
 * Draws a ribbon trail behind the object. Each time it has moved farther than TrailWidth since the
 * last extension, two points straddling it are pushed into a strip mesh, which is drawn every
 * frame. The mesh is created on the first point and kept in a RenderJob; Reset drops it so the
 * next extension starts a new trail.
 */
using UnityEngine;
using GalsaNia.BW.Game.Unity.Terrain;

namespace GalsaNia.BW.Game.Unity.Components
{
    public class TrailComponent : MonoBehaviour
    {
        public Material Material;
        public float TrailWidth;

        private RenderJob _renderJob;
        private Vector3 _oldPos;
        private float _trailULength;

        private int BASE_TERRAIN_RENDER_QUEUE = 2500;

        public void Update()
        {
            Vector3 pos = gameObject.transform.position;

            if ((pos - _oldPos).magnitude > TrailWidth)
            {
                Debug.LogWarning("Extend Trail");
                ExtendTrail();
                _oldPos = pos;
            }
            // Until the first extension there is no mesh, so nothing is drawn.
            if (_renderJob.Mesh != null)
            {
                Render();
            }
        }

        private void Render()
        {
            Material.renderQueue = BASE_TERRAIN_RENDER_QUEUE + 50;

            // Mesh points are stored relative to the job's position, so this matrix moves them
            // back to world space.
            var m = new Matrix4x4();
            m.SetTRS(_renderJob.Position, Quaternion.identity, Vector3.one);
            Graphics.DrawMesh(_renderJob.Mesh, m, Material, 0);
        }

        private void ExtendTrail()
        {
            // Steps the texture U coordinate by 0.25 and wraps it to at most 1; e.g. 0.75 becomes
            // 1.0, then 1.25 wraps to 0.25.
            _trailULength += 0.25f;
            while(_trailULength > 1)
            {
                _trailULength -= 1;
            }
            Vector3 pos = gameObject.transform.position + Vector3.up * 0.1f;

            // Half of TrailWidth along the object's rotated left axis, so the two points lie
            // TrailWidth apart across its heading.
            Vector3 dir = gameObject.transform.rotation * Vector3.left * 0.5f * TrailWidth;

            AddPointToJob(pos - dir);
            AddPointToJob(pos + dir);

            _renderJob.MeshSource.Apply(_renderJob.Mesh);
        }

        private void AddPointToJob(Vector3 point)
        {
            if(_renderJob.Mesh == null)
            {
                CreateTrailMesh();
            }

            // Points are stored relative to the position where the trail mesh was created.
            _renderJob.MeshSource.PushPoint(point - _renderJob.Position, Vector3.up, _trailULength);
        }

        private void CreateTrailMesh()
        {
            Mesh mesh = new Mesh();
            StripMeshSource meshSource = new StripMeshSource(2);
            meshSource.Apply(mesh);
            _renderJob = new RenderJob(mesh, meshSource, gameObject.transform.position);
        }

        struct RenderJob
        {
            public Mesh Mesh;
            public StripMeshSource MeshSource;
            public Vector3 Position;

            public RenderJob( Mesh mesh, StripMeshSource source, Vector3 position) {
                Mesh = mesh;
                MeshSource = source;
                Position = position;
            }
        }

        internal void Reset()
        {
            _renderJob.Mesh = null;
            _renderJob.MeshSource = null;
        }
    }
}
