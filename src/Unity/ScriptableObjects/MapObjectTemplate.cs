/*
 * Unity asset holding a map object's prefab, display name and two icons.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
	public class MapObjectTemplate : ScriptableObject
	{
		public GameObject GameObject;
		public string Name;
		public Texture Icon;
		public Texture HoveringIcon;
	}
}
