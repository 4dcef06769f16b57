/*
 * Unity asset pairing a street ID and a height with prefabs whose shared material and mesh are
 * read by index.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
	public class VisualBridge : ScriptableObject
	{
		public int StreetID;
		public float Height;
		public GameObject[] Placables;

		public Material GetMaterial(int index)
		{
			return Placables[index].renderer.sharedMaterial;
		}

		public Mesh GetMesh(int index)
		{
			var fil = (MeshFilter)Placables[index].GetComponent("MeshFilter");
			return fil.sharedMesh;
		}
	}
}
