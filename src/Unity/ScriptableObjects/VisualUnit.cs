/*
 * Unity asset describing how one unit type looks and moves on screen: its prefab and wreck prefab,
 * speeds, animation settings, trail look, icons and thumbnail, preview placement and idle
 * animation timing. It holds settings only and has no behavior.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.ScriptableObjects
{
    public class VisualUnit : ScriptableObject
    {
        public string unitname;

        public GameObject Prefab;

        public float Speed;

        public float MaxSpeed;

        public bool Animated;

        public float AnimSpeed = 3.0f;

        public GameObject WreckPrefab;

        public Material TrailMaterial;

        public float TrailWidth;

        public bool VisuallyTurn = true;

        public Texture IconBase;
        public Texture Icon;
        public Texture Thumbnail;
        public float PreviewScale = 1.0f;
        public float PreviewVerticalOffset;
        public float PreviewHorizontalOffset;

        public float IdleAnimationCooloff;

        public float IdleAnimationVariance;
    }
}
