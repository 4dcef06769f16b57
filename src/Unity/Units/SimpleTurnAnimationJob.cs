using UnityEngine;
using GalsaNia.BW.Game.Core.MapObjects;
using GalsaNia.BW.Game.Unity.Components;

namespace GalsaNia.BW.Game.Unity.Units
{
    /// <summary>
    /// AnimationJob that turns a transform towards a target position.
    /// </summary>
    public class SimpleTurnAnimationJob : AnimationJob
    {
        Transform transform;
        private Vector3 _selfPosition;
        private Vector3 _targetPosition;
        private float _angle;
        private Quaternion _targetRotation;

        private bool _instantTurn;
        private bool _forcePosition;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleTurnAnimationJob"/> class. Based on transforms.
        /// </summary>
        /// <param name="transform">Transform of the targeted object.</param>
        /// <param name="position">Start position.</param>
        /// <param name="target">Position to turn to.</param>
        /// <param name="instantTurn">Determines if the turn happens in a moment</param>
        public SimpleTurnAnimationJob(Transform transform, Vector3 position , Vector3 target, bool instantTurn = false)
        {
            // This overload first moves the transform to the given position, so the turn is
            // computed from there, not from where the transform currently is.
            this.transform = transform;

            _instantTurn = instantTurn;

            _targetPosition = target;
            _selfPosition = position;
            _forcePosition = true;
        }

        /// <summary>
        /// Turns from the transform's current position, because _forcePosition stays false.
        /// </summary>
        public SimpleTurnAnimationJob(Transform transform, Vector3 target, bool instantTurn = false)
        {
            this.transform = transform;

            _instantTurn = instantTurn;

            _targetPosition = target;
        }

        #region unit movement

         public override void Start(UnitController controller)
        {
            if (_forcePosition)
            {
                transform.position = _selfPosition;
            }
            // Uses the full 3D difference, so a target at another height also tilts the transform.
            _targetRotation = Quaternion.LookRotation(_targetPosition - transform.position);

            if (_instantTurn)
            {
                Finish();
            }
             
            Quaternion oldRotation = transform.rotation;
            _angle = Quaternion.Angle(oldRotation, _targetRotation);
        }

        /// <summary>
        /// Rotates the transform a step towards the target rotation.
        /// </summary>
         public override void Update()
         {
             if (Done)
             {
                 return;
             }

             //Angle*time to seconds
             float stepSize = 360 * Time.deltaTime;

             // The turn rate is 360 degrees per second. At 60 fps a step is 6 degrees, so a 90
             // degree turn takes 15 frames.
             Quaternion oldRotation = transform.rotation;
             float oldangle = Quaternion.Angle(oldRotation, _targetRotation);
             // When the remaining angle is smaller than one step, snap to the exact target and
             // finish instead of taking a partial step.
             if (oldangle < stepSize)
             {
                 Finish();
                 return;
             }

             transform.rotation = Quaternion.RotateTowards(oldRotation, _targetRotation, stepSize);
         }

        public override void LateUpdate()
        {
        }

        public override void Finish()
        {
            transform.rotation = _targetRotation;
            Done = true;
        }
        #endregion
    }
}
