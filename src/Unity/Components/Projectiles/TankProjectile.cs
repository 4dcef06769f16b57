/*
 * Flies from the spawn position to TargetPosition, either in a straight line or along a spline
 * arcing through a raised midpoint. Time is normalized progress, advanced so the trip takes the
 * distance divided by Speed in seconds. Once Time passes 1, the projectile spawns the explosion
 * effect, detaches the trail and sets Done.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components.Projectiles {
	public class TankProjectile : Projectile {
		private float _dist;
		private Vector3 _dir;
		public GameObject Trail = null;
		public GameObject effectExplosion;

		// ballistic path
		private Vector3[] _pathPositions;
		public bool straight = true;
		
		public void Start()
		{
			Done = false;
			var startPos = transform.position;
			_dir = TargetPosition - startPos;
			_dist = _dir.magnitude; 
			_dir.Normalize();
			Time = 0.0f;

			_pathPositions = new Vector3[3];
			_pathPositions[0] = startPos;
			// The apex sits halfway along and 0.8 times the distance up, e.g. a 10-unit shot peaks
			// 8 units above the midpoint.
			_pathPositions[1] = startPos + _dir * _dist * 0.5f + new Vector3(0, _dist*0.8f, 0);
			_pathPositions[2] = TargetPosition;
		}
	   
		public void Update()
		{
			if (Done)
				return;
	
			// Dividing by the distance makes the travel time grow with length, e.g. distance 10 at
			// Speed 5 takes 2 seconds.
			Time += UnityEngine.Time.deltaTime * Speed / _dist;			
			if (Time < 0)
				return;
			
			if (Time > 1.0f)
			{
                if (effectExplosion)
                {
                    // The explosion spawns 0.1 above the target and is destroyed after 5 seconds.
                    Destroy(FX.Spawn(effectExplosion, TargetPosition + new Vector3(0, 0.1f, 0), effectExplosion.transform.rotation), 5);
                }
				if (Trail)
				{
					// remove parent so that particles don't stop rendering
					Trail.transform.parent = null;
					
					// kill particle system after trail has died down
					Destroy(Trail, 3.0f);
					Trail = null;
				}
				Done = true;
			}
			else
			{
				var lastPos = transform.position;
				
				Vector3 pos;
				if (straight) {
					pos = Vector3.Lerp(_pathPositions[0], _pathPositions[2], Time);
				} else {
					pos = Spline.Interp(_pathPositions, Time, EasingType.Quadratic);
				}
                
				transform.position = pos;
				// The projectile faces along the step just taken.
				transform.rotation = Quaternion.LookRotation(pos - lastPos);
			}
		}
	}
}
