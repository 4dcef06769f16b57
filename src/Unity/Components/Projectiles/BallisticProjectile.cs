/*
 * Flies the projectile along a curved spline from where it spawned to TargetPosition. Start sets
 * up three control points: the start, a raised and sideways-shifted midpoint, and the target.
 * Update moves the normalized Time forward at Speed divided by the distance. Past 1 it stops
 * particle emission and sets Done.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components.Projectiles
{
	[AddComponentMenu("GalsaNia/Battleworlds/Units/Ballistic Projectile")]
	public class BallisticProjectile : Projectile
	{
		private Vector3 _startPosition;
		private float _dist;
		private Vector3 _dir;

		private float _horizontalOffset;

		private Vector3[] _pathPositions;

		public void Start()
		{
			Done = false;
			_startPosition = transform.position;
			_dir = TargetPosition - _startPosition;
			_dist = _dir.magnitude;
			_dir.Normalize();

			// Random.value lies in [0, 1], so the sideways offset lies between -0.25 and 0.25 of
			// the distance.
			_horizontalOffset = (Random.value - 0.5f) * 0.5f;

			_pathPositions = new Vector3[3];
			_pathPositions[0] = _startPosition;
			// (dir.z, 0, -dir.x) is perpendicular to dir in the horizontal plane. For a distance
			// of 10 the midpoint rises by 3 and moves sideways by up to 2.5.
			_pathPositions[1] = _startPosition + _dir * _dist * 0.5f + new Vector3(0, _dist * 0.3f, 0) +
			                    new Vector3(_dir.z, 0.0f, -1.0f*_dir.x) * _dist * _horizontalOffset;
			_pathPositions[2] = TargetPosition;

			Time = 0.0f;
		}

		public void Update()
		{
			// Dividing by the distance makes the flight last distance/Speed seconds. Distance 20
			// at Speed 10 reaches Time 1 after 2 seconds.
			Time += UnityEngine.Time.deltaTime * Speed / _dist;
			if (Time < 0.0f)
				return;

			if (Time > 1.0f)
			{
				ParticleSystem[] systems = this.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem sys in systems)
				{
					sys.enableEmission = false;
				}
				Done = true;
			}
			else
			{
				Vector3 tempPos = Spline.Interp(_pathPositions, Time, EasingType.Quadratic, true, false);
				transform.position = tempPos;
			}
		}

	}
}
