/*
 * Animates a unit's transform along a path of hexes. Positions are precomputed in scene space, and
 * each Update moves along them at a speed that accelerates toward a cap and brakes near the end,
 * turning the transform to face its motion. Trail particle effects are switched on at start,
 * recolored with each new hex's dust color, and switched off at the end. The optional callback is
 * told the final hex and the last step's direction at construction, and again with moving set to
 * false on finish.
 */
using System;
using GalsaNia.BW.Game.Core;
using GalsaNia.BW.Game.Unity.Components;
using GalsaNia.BW.Game.Unity.MathUtils;
using UnityEngine;
using Rect = UnityEngine.Rect;

namespace GalsaNia.BW.Game.Unity.Units
{
	public class SimpleMoveAnimationJob : AnimationJob
	{
		public delegate void MotionStateCallback(Hex hex, SegmentDirection dir, bool moving);

		public float Speed = 1f;
		private Transform transform;
		private Vector3[] pathPositions;
		private Hex[] pathHexes;
		private float animationValue;
		private int _lastPathIndex;
		private MotionStateCallback _callback;
		private float _currentSpeed;
		private UnitManagerComponent _mgr;

		public SimpleMoveAnimationJob( Transform transform, Hex[] pathHexes, UnitManagerComponent mgr, MotionStateCallback callback = null )
		{
			this.transform = transform;
			this.pathHexes = pathHexes;
			animationValue = 0f;
			_lastPathIndex = 0;
			_callback = callback;
			_mgr = mgr;

			pathPositions = new Vector3[pathHexes.Length];

			for( int i = 0; i < pathHexes.Length; i++ )
			{
				pathPositions[i] = mgr.GetScenePositionOfField(pathHexes, i);
			}

			// Needs at least two hexes, because the last step's direction comes from the final
			// pair.
			NotifyMotionStateChange(pathHexes[pathHexes.Length - 1], pathHexes[pathHexes.Length - 2].GetDirection(pathHexes[pathHexes.Length - 1]), true);
		}

		private void NotifyMotionStateChange(Hex hex, SegmentDirection segmentDirection, bool moving)
		{
			if (_callback != null)
				_callback(hex, segmentDirection, moving);
		}

		public override void Start( UnitController controller )
		{
			foreach (Transform t in transform)
			{
				if (t.gameObject.CompareTag("TrailFX"))
				{
					t.gameObject.active = true;
					t.gameObject.GetComponent<ParticleSystem>().enableEmission = true;
				}
			}
			UpdateTrail( pathHexes[0] );

			// Speed starts at 0, so the unit accelerates from rest.
			_currentSpeed = 0f;
		}

		private void UpdateTrail(Hex hex)
		{
			foreach (Transform t in transform)
			{
				if (t.gameObject.CompareTag("TrailFX"))
				{
					var particleSystem = t.gameObject.GetComponent<ParticleSystem>();
					particleSystem.startColor = _mgr.GetDustColorOfField( hex );
				}
			}
		}

		public override void Update()
		{
			int pathIndex;

			float timeLeft;
			var curPos = Curve.MoveOnPath( pathPositions, transform.position, ref animationValue, out timeLeft, out pathIndex, _currentSpeed, 100f, 1f);

			// For example, Speed 1 gives a cap of about 1.73, an acceleration of 3.46 and braking
			// of 6.93 per second each second.
			float max = Speed * Mathf.Sqrt(3);
			float acceleration = max * 2;
			float brakeaccel = acceleration * 2;
			if (timeLeft < 0.5f)
			{
				// Within half a second of the end, speed drops but never below 1, so the unit
				// still keeps moving to the last point.
				_currentSpeed = Mathf.Max(1, _currentSpeed - brakeaccel * Time.deltaTime);
			}
			else
			{
				if (_currentSpeed < max)
					_currentSpeed = Mathf.Min(max, _currentSpeed + acceleration*Time.deltaTime);
			}
			// Rotation is skipped when the position did not change, which avoids LookRotation on a
			// zero vector.
			if (!curPos.Equals(transform.position))
			{
				transform.rotation = Quaternion.LookRotation(curPos - transform.position);
			}
			transform.position = curPos;
			if (_lastPathIndex != pathIndex)
			{
				_lastPathIndex = pathIndex;
				UpdateTrail( pathHexes[pathIndex] );
			}
			// The job ends only when MoveOnPath reports exactly zero time left; Finish then snaps
			// the transform to the final position.
			if (timeLeft == 0.0f)
			{
				Finish();
			}
		}

		public override void LateUpdate()
		{
		}

		public override void Finish()
		{
			// The end position is read before pathPositions is cleared.
			var position = pathPositions[pathPositions.Length - 1];
			pathPositions = null;
			transform.position = position;
			Done = true;

			foreach (Transform t in transform)
			{
				if (t.gameObject.CompareTag("TrailFX"))
				{
					t.gameObject.GetComponent<ParticleSystem>().enableEmission = false;
				}
			}

			NotifyMotionStateChange(pathHexes[pathHexes.Length - 1], pathHexes[pathHexes.Length - 2].GetDirection(pathHexes[pathHexes.Length - 1]), false);
		}
	}
}
