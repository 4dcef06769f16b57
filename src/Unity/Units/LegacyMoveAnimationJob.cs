using GalsaNia.BW.Game.Unity.MathUtils;
using UnityEngine;
using GalsaNia.BW.Game.Core;

namespace GalsaNia.BW.Game.Unity.Units
{
    /// <summary>
    /// Drives a unit along a hex path in four states: START plays the pull-away clip, DRIVE follows
    /// the curve, STOP plays the braking clip and tweens rotation, IDLE is done.
    /// </summary>
    public class LegacyMoveAnimationJob : LegacyAnimationJob
    {
        public delegate void MotionStateCallback(Core.Hex hex, SegmentDirection dir, bool moving);

        protected enum MoveAnimationState
        {
            IDLE,
            START,
            DRIVE,
            STOP
        }

        // path used for movement animation
        private Vector3[] pathPositions = null;
        private bool[] pathBelowBridges = null;
        private Hex[] pathHexes;

        // progress of animation
        private float animationValue;
        private int _lastPathIndex = 0;
        private int _startIndex;
        private int _stopIndex;

        public float _speed = 1.0f;
        public float _maxSpeed = 2.0f;
        public float _animSpeed = 3.0f;
        private MotionStateCallback _callback;
        private Components.UnitController _ctrl;
        MoveAnimationState _animationState;
        float _currentSpeed;
        Vector3 _targetPosition;
        Vector3 _targetNormal;
        public Vector3 TargetNormal { get { return _targetNormal; } set { _targetNormal = value; } }
        public bool FollowTopology = false;
        private Quaternion _stopTweenRotStart;
        private Quaternion _stopTweenRotEnd;

        /// <summary>
        /// pathHexes needs at least two entries, because the first and second positions are always
        /// read.
        /// </summary>
        public LegacyMoveAnimationJob(Components.UnitController ctrl, Hex[] pathHexes, int startIndex, int stopIndex, MotionStateCallback callback = null)
            : base(ctrl)
        {
            this.pathHexes = pathHexes;

            animationValue = 0.0f;
            _lastPathIndex = 0;
            _startIndex = startIndex;
            _stopIndex = stopIndex;
            _callback = callback;
            _ctrl = ctrl;

            // build animationpath
            pathPositions = new Vector3[pathHexes.Length];
            pathBelowBridges = new bool[pathHexes.Length];
            for (int i = 0; i < pathHexes.Length; i++)
            {
                pathPositions[i] = _ctrl.Manager.GetScenePositionOfField(pathHexes, i, out pathBelowBridges[i], true);
            }
            _targetPosition = pathPositions[pathPositions.Length - 1];
            // Set the first/last position on the midpoint of the way to drive in/out of the position.
            // (otherwise car won't align itself so nicely towards next field).
            pathPositions[0] = Vector3.Lerp(pathPositions[0], pathPositions[1], 0.5f);
            // With two hexes the curve runs from the single midpoint to the target itself.
            if (pathPositions.Length == 2)
            {
                pathPositions[1] = _targetPosition;
            }
            else
            {
                pathPositions[pathPositions.Length - 1] = Vector3.Lerp(pathPositions[pathPositions.Length - 2], pathPositions[pathPositions.Length - 1], 0.5f);
            }
        }

        public void SetSpeeds(float animSpeed, float baseSpeed, float maxSpeed)
        {
            _speed = baseSpeed;
            // The extra top speed grows with path length: 3 positions give none, 8 or more give
            // the full maxSpeed. For 5 positions the factor is 2*2/10 = 0.4.
            _maxSpeed = baseSpeed + Mathf.Max(0, maxSpeed - baseSpeed) * Mathf.Clamp01(2 * (pathPositions.Length - 3) / 10.0f);
            _animSpeed = animSpeed;
        }

        public override void Start(Components.UnitController controller)
        {
            base.Start(controller);
            //prepare fader
            for (int i = 0; i < pathHexes.Length; i++)
            {
                if (pathBelowBridges[i])
                {
                    _ctrl.Manager.AddStaticFadeSource(pathPositions[i], _ctrl);
                }
            }

            foreach (UnityEngine.Transform child in this.transform)
            {
                if (child.gameObject.CompareTag("TrailFX"))
                {
                    child.gameObject.SetActive(true);
                    child.gameObject.GetComponent<ParticleSystem>().enableEmission = true;
                }
            }

            animation[animation.gameObject.name + "@anhalten"].speed = _animSpeed;
            animation[animation.gameObject.name + "@anfahren"].speed = _animSpeed;

            // A job that starts mid-path skips the pull-away clip and jumps straight into DRIVE at
            // the start index.
            if (_startIndex == 0)
            {
                _animationState = MoveAnimationState.START;
                animation.Play(animation.gameObject.name + "@anfahren");
                if (animationSoundPlayer != null)
                    animationSoundPlayer.PlayAnimationSound(animation.GetClip(animation.gameObject.name + "@anfahren"), false);
                this.UpdateTrail(pathHexes[0]);
                _currentSpeed = 0.0f;
                NotifyMotionStateChange(pathHexes[0], pathHexes[1].GetDirection(pathHexes[0]), true);
            }
            else
            {
                _animationState = MoveAnimationState.DRIVE;
                animation[animation.gameObject.name + "@fahren"].speed = _animSpeed;
                animation.Play(animation.gameObject.name + "@fahren");
                animationValue = 0.0f;
                // interpolate for up to 100 loops and break if we reach _startIndex
                int loops = 100;
                Vector3 newPos = transform.position;
                _currentSpeed = _speed * Mathf.Sqrt(3);
                int pathIndex;
                // Steps the curve parameter in hundredths until it reaches the segment of
                // _startIndex; after 100 steps it stops wherever it is.
                for (var i = 0; i < loops; i++)
                {
                    animationValue = animationValue + 1.0f / loops;
                    newPos = Curve.Interp(pathPositions, animationValue, out pathIndex);
                    if (pathIndex == _startIndex)
                    {
                        break;
                    }
                }
                _lastPathIndex = _startIndex;
                moveToPosition(newPos);

                // At the last hex there is no next hex, so the direction is taken from the
                // previous one instead.
                if (pathHexes.Length == _startIndex + 1)
                {
                    this.NotifyMotionStateChange(pathHexes[_startIndex], pathHexes[_startIndex].GetDirection(pathHexes[_startIndex - 1]), true);
                }
                else
                {
                    this.NotifyMotionStateChange(pathHexes[_startIndex], pathHexes[_startIndex + 1].GetDirection(pathHexes[_startIndex]), true);
                }
            }
        }

        private void UpdateTrail(Hex hex)
        {
            ParticleSystem currentTrail;
            foreach (UnityEngine.Transform child in this.transform)
            {
                if (child.gameObject.CompareTag("TrailFX"))
                {
                    currentTrail = child.gameObject.GetComponent<ParticleSystem>();
                    currentTrail.startColor = _ctrl.Manager.GetDustColorOfField(hex);
                }
            }
        }

        public override void Update()
        {
            //if state is moving but animation is no loger playing
            if (!animation.IsPlaying(animation.gameObject.name + "@anfahren") && _animationState == MoveAnimationState.START)
            {
                //STATE DRIVE
                animation[animation.gameObject.name + "@fahren"].speed = _animSpeed;
                animation.Play(animation.gameObject.name + "@fahren");
                _animationState = MoveAnimationState.DRIVE;
                transform.position = pathPositions[0];
            }

            if (animation.IsPlaying(animation.gameObject.name + "@fahren"))
            {
                //catch the case of startIndex != 0, i.e. unit starts animation in already moving state
                if (_animationState == MoveAnimationState.START)
                {
                    _animationState = MoveAnimationState.DRIVE;
                    transform.position = pathPositions[0];
                }

                //Add a peak: a mostly decreasing exponential function starting at animationValue =0.5 (t=1,v=0) and moving to animationValue = 1 (t=3, v=0.75 of (_maxspeed - _speed))
                //animationValue corresponds to time t. animationValue=0.5 corresponds to start at 50% of the path, t=1, so the exponents are transformed by -1, everything scaled down to 0.5, for a total of t = (2x-1)*2+1
                //The starting velocity will be determined count% before this function is called (this methods is called on every update, with typical values of around 16 hz, so 1% of the path will be about 8ms away from the caller). This means the starting velocity will be about equal to that of the standard speed class
                //if the animation is only for a peak, extremely small animation.speed values will not place the max speed value at the proper place. Hence, slap a factor on it.
                float emphasis = (_maxSpeed - _speed) * 16f * animationValue * animationValue * (1 - animationValue) * (1 - animationValue);
                _currentSpeed = (_speed + emphasis) * Mathf.Sqrt(3);//compensate for "too slow hexes", but do not go as far as to compensate for the speed class correcting factor that is about 1.05
                int newIndex;
                float overDestination;
                var newPos = Curve.MoveOnPath(pathPositions, transform.position, ref animationValue, out overDestination, out newIndex, _currentSpeed, 100, 0.1f);
                // MoveOnPath reports zero overshoot once the end of the curve is reached; the
                // final heading then comes from the true target, not the midpoint endpoint.
                if (overDestination == 0)
                {  //we're done, service the rotation
                    _stopTweenRotStart = transform.rotation;
                    Vector3 ed = _targetPosition - transform.position;
                    // Flattening keeps the final facing level before the ground normal tilt is
                    // applied on top.
                    ed.y = 0.0f;
                    Quaternion qd = new Quaternion();
                    qd.SetLookRotation(ed, Vector3.up);

                    Quaternion qn = Quaternion.FromToRotation(Vector3.up, _targetNormal); //visual rotation after arrival

                    _stopTweenRotEnd = qn * qd;
                    _animationState = MoveAnimationState.STOP;
                    animation.Play(animation.gameObject.name + "@anhalten", PlayMode.StopAll);
                    if (animationSoundPlayer != null)
                        animationSoundPlayer.StopAnimationSound(animation.GetClip(animation.gameObject.name + "@anfahren"), 0.75f);
                }
                else
                {
                    moveToPosition(newPos);
                }

                // Index changes drive both the dust colour and early completion at _stopIndex.
                if (_lastPathIndex != newIndex)
                {
                    _lastPathIndex = newIndex;
                    this.UpdateTrail(pathHexes[newIndex]);
                    if (newIndex == _stopIndex)
                    {
                        this.Finish();
                    }
                }
            }
            else
            {
                if (_animationState == MoveAnimationState.STOP)
                {
                    //animation of slowdown for position
                    AnimationState anhalten = animation[animation.gameObject.name + "@anhalten"];

                    if (animation.isPlaying)
                    {
                        // The rotation tween finishes at half of the braking clip and holds there
                        // for the rest.
                        float interpolationValue = System.Math.Min(1.0f, 2.0f * anhalten.normalizedTime);
                        transform.rotation = Quaternion.Slerp(_stopTweenRotStart, _stopTweenRotEnd, interpolationValue);
                    }
                    else
                    {
                        transform.rotation = _stopTweenRotEnd;
                        _animationState = MoveAnimationState.IDLE;
                        this.Finish();
                    }
                }
            }
        }

        private void moveToPosition(Vector3 pos)
        {
            Vector3 dir = pos - transform.position;
            // Without topology following the unit turns only around the vertical axis.
            if (!FollowTopology)
            {
                dir.y = 0.0f;
            }
            // A zero-length direction has no LookRotation, so the heading is kept when the
            // position has not changed.
            if (!pos.Equals(transform.position))
            {
                transform.rotation = Quaternion.LookRotation(dir);
            }
            transform.position = pos;
        }

        public override void LateUpdate()
        {
            //inverse pos hack during slowdown time to match fence position
            if (_animationState == MoveAnimationState.STOP && animation.IsPlaying(animation.gameObject.name + "@anhalten"))
            {
                transform.position = _targetPosition;
            }
        }

        public override void Finish()
        {
            base.Finish();
            // RemoveStaticFadeSources takes the controller, so every fade source added for this
            // unit goes in one call; later matches make the same call again.
            for (int i = 0; i < pathHexes.Length; i++)
            {
                if (pathBelowBridges[i])
                {
                    _ctrl.Manager.RemoveStaticFadeSources(_ctrl);
                }
            }
            // Clearing the path here means later Update calls cannot reuse it.
            pathPositions = null;
            transform.position = _targetPosition;
            Done = true;

            foreach (UnityEngine.Transform child in this.transform)
            {
                if (child.gameObject.CompareTag("TrailFX"))
                {
                    child.gameObject.GetComponent<ParticleSystem>().enableEmission = false;
                }
            }

            // Final notice reports arrival at the last hex with moving = false.
            this.NotifyMotionStateChange(this.pathHexes[this.pathHexes.Length - 1], this.pathHexes[this.pathHexes.Length - 1].GetDirection(this.pathHexes[this.pathHexes.Length - 2]), false);
        }

        private void NotifyMotionStateChange(Hex hex, SegmentDirection segmentDirection, bool moving)
        {
            if (this._callback != null)
            {
                this._callback(hex, segmentDirection, moving);
            }
        }
    } //end class
} //end namespace
