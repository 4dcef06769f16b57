/*
 * Base projectile component exposing a speed, a time value, a target position and a done flag for
 * subclasses to drive.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components.Projectiles
{
    public abstract class Projectile : MonoBehaviour
    {
        public float Speed;
        public float Time;

		public Vector3 TargetPosition {get; set;}
		public bool Done {get; protected set;}
    }
}
