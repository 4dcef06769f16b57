/*
 * Base class for seam templates. It holds the inner and outer ground type strings and builds a
 * SeamObject from a prefab's shared mesh and material, which subclasses then fill with scale and
 * rotation.
 */
using GalsaNia.BW.Game.Core;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
    public class SeamTemplate : ScriptableObject
    {
        public class SeamObject
        {
            public Mesh Mesh;
            public Material Material;
            public float Scale;
            public float Rotation;
        }

        public string InnerGroundTypes;
        public string OuterGroundTypes;

        protected SeamObject CreateSeamObject(GameObject prefab)
        {
            var result = new SeamObject();
            // The prefab needs a MeshFilter and a renderer. The shared mesh and material are
            // stored, not per-object copies.
            var meshFilter = (MeshFilter)prefab.GetComponent("MeshFilter");
            result.Mesh = meshFilter.sharedMesh;
            result.Material = prefab.renderer.sharedMaterial;
            return result;
        }
    }
}
