/*
 * Wraps one mesh, material and layer for immediate drawing with Graphics.DrawMesh, which draws for
 * a single frame only, so Render must be called each frame; both Render overloads turn shadow
 * casting off.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Rendering
{
    public class RenderJob
    {
        public int Layer;
        public Mesh Mesh;
        public Material Material;

        public RenderJob(Mesh mesh, Material material, int layer = 0)
        {
            Mesh = mesh;
            Material = material;
            Layer = layer;
        }

        public virtual void Render(Camera cam, Matrix4x4 mtx, bool receiveShadows = true)
        {
            Graphics.DrawMesh(Mesh, mtx, Material, Layer, cam, 0, null, false, receiveShadows);
        }

        public virtual void Render(Matrix4x4 mtx, bool receiveShadows = true)
        {
            // With a null camera the mesh is drawn in all cameras.
            Graphics.DrawMesh(Mesh, mtx, Material, Layer, null, 0, null, false, receiveShadows);
        }

        public virtual void Destroy()
        {
            // Only the mesh is destroyed here, not the material.
            Object.Destroy(Mesh);
        }
    }
}
