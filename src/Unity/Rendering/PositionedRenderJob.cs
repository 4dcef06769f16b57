/*
 * Draws one mesh with its own transform, built from a position, a yaw in degrees and a scale
 * applied to X and Z only. Render multiplies the caller's matrix by this transform, and all jobs
 * share one static shadow flag.
 */
using UnityEngine;

using GalsaNia.BW.Game.Unity;


namespace GalsaNia.BW.Game.Unity.Rendering
{
    public class PositionedRenderJob : RenderJob
    {
        public static bool CastShadows = false;

        public Matrix4x4 Matrix;

        public PositionedRenderJob(Mesh mesh, Material material, Vector3 position, float rotation = 0f, float scale = 1f)
            : base(mesh, material, 0)
        {
            Matrix = Matrix4x4.TRS(position, Quaternion.Euler(0f, rotation, 0f), new Vector3(scale, 1f, scale));
        }

        public override void Render(Matrix4x4 mtx, bool receiveShadows)
        {
            Graphics.DrawMesh(Mesh, mtx * Matrix, Material, Layer, null, 0, null, CastShadows, receiveShadows);
        }
    }
}
