// Stand-in for the water script of Unity's standard assets (outside code): keeps its mode; draws nothing.
using UnityEngine;

public class Water : MonoBehaviour
{
	public enum WaterMode
	{
		Simple = 0,
		Reflective = 1,
		Refractive = 2
	}

	public WaterMode m_WaterMode = WaterMode.Refractive;
}
