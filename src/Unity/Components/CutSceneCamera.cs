/*
 * Glides the camera from its pose at Start toward Target's position and facing, easing both by the
 * Fade curve in LateUpdate. Once progress passes 1, the camera stops moving and IsDone returns
 * true.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components
{
	class CutSceneCamera : MonoBehaviour
	{
		private Vector3 _startPosition;
		private Vector3 _startDirection;
		private float _time;
		private bool _done = false;
		public Transform Target;
		public float Speed;

		public AnimationCurve Fade = new AnimationCurve( new Keyframe( 0.0f, 0.0f), new Keyframe( 1.0f, 1.0f));

		public void Start()
		{
			_startPosition = transform.position;
			_startDirection = transform.forward;
			_time = 0.0f;
		}
		
		public void OnEnable()
		{
			_time = 0.0f;
		}

		public void LateUpdate()
		{
			_time += UnityEngine.Time.deltaTime;
			// Progress runs from 0 to 1 over 10 / Speed seconds, e.g. Speed 2 finishes after 5
			// seconds.
			var t = _time * Speed * 0.1f;
			if (t <= 1.0f)
			{
				transform.position	= Vector3.Lerp(_startPosition, Target.position, Fade.Evaluate(t));
				var dir =Vector3.Slerp(_startDirection, Target.forward, Fade.Evaluate(t));
				// The eased direction is turned into a rotation, so the view swings smoothly
				// toward the target's facing.
				transform.rotation = Quaternion.LookRotation(dir);
			}
			else
			{
				_done = true;
			}
		}
		

		public bool IsDone()
		{
			return _done;
		}
	}
}
