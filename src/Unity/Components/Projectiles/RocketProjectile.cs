/*
 * Flies a rocket along a three-point spline from its spawn position to TargetPosition. The path
 * arches up by 30% of the distance at its midpoint and bends sideways by a random offset. Update
 * advances a normalized Time along the path. Once Time passes 1, the rocket spawns an explosion,
 * detaches its trail so the trail can fade, and sets Done.
 */
using System;
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.Components.Projectiles
{
    public class RocketProjectile : Projectile
    {
        public GameObject effectExplosion;
        public GameObject trail;
        public float randomness = 1.0f;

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

            // With randomness 1, Random.value in [0,1] gives an offset in [-0.25,0.25] of the
            // distance. With randomness 2, the range becomes [-0.25,0.75].
            _horizontalOffset = (UnityEngine.Random.value * randomness - 0.5f)*0.5f;

            _pathPositions = new Vector3[3];
            _pathPositions[0] = _startPosition;
            // The vector (dir.z, 0, -dir.x) is horizontal and perpendicular to the flight
            // direction, so the offset bends the arc sideways.
            _pathPositions[1] = _startPosition + _dir * _dist * 0.5f + new Vector3(0.0f, _dist * 0.3f, 0.0f) + new Vector3(_dir.z, 0.0f, -1.0f * _dir.x) * _dist * _horizontalOffset;
            _pathPositions[2] = TargetPosition;
        }

        public void Update()
        {
            if (Done)
                return;

            // Time is the fraction of the path covered so far. For example, a distance of 20 at
            // Speed 10 takes 2 seconds. A negative starting Time delays launch until it climbs
            // past 0.
            Time += UnityEngine.Time.deltaTime * Speed / _dist;

            if (Time < 0.0f)
                return;

            if (Time > 1.0f)
            {
                Destroy(FX.Spawn(effectExplosion, TargetPosition + new Vector3(0.0f, 0.1f, 0.0f), effectExplosion.transform.rotation), 5.0f);

                var trailComp = trail.GetComponent<TrailRenderer>();
                // Stretches the trail's lifetime by the flight duration, which is distance divided
                // by Speed.
                trailComp.time *= _dist / Speed;
                Destroy(trail, 3.0f);
                // Unparenting lets the trail outlive the rocket for its 3-second destroy delay.
                trail.transform.parent = null;

                Done = true;
                return;
            }

            var prev_pos = transform.position;
            var pos = Spline.Interp(_pathPositions, Time, EasingType.Quadratic, true);
            var dir = pos - prev_pos;

            transform.position = pos;
            // Points the rocket along its movement since the last frame.
            transform.rotation = Quaternion.LookRotation(dir);
        }
    }
}
