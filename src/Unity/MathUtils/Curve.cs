/*
 * Moves a point along a smooth curve through a list of points. Interp turns a parameter t in 0..1
 * into a position on one cubic Bezier segment between two neighbouring points, with control points
 * taken from the surrounding neighbours. MoveOnPath steps t forward in fixed increments and moves
 * the position toward each sample by a per-frame distance. GizmoDraw samples the same curve and
 * also draws each segment's control polygon for debugging.
 */
using UnityEngine;

namespace GalsaNia.BW.Game.Unity.MathUtils
{
    public class Curve
    {
        /// <summary>
        /// distanceLeft is a speed scaled by Time.deltaTime. Samples within reach plus
        /// goalAheadDistance are consumed: the position jumps to each one it can reach, and t grows
        /// by 1/smoothnessFactor (0.01 at 100). The remaining distance then moves toward the last
        /// sample. pathPosition is updated by reference, and distanceToGoal is the last distance
        /// measured.
        /// </summary>
        public static Vector3 MoveOnPath(Vector3[] pts, Vector3 currentPosition, ref float pathPosition, out float distanceToGoal, out int lowerIdx, float distanceLeft = 1.0f, float smoothnessFactor = 100.0f, float goalAheadDistance = 0.1f)
        {
            distanceLeft *= Time.deltaTime;
            pathPosition = Mathf.Clamp01(pathPosition);
            Vector3 goalPoint = Interp(pts, pathPosition, out lowerIdx);
			
            while ((distanceToGoal = (goalPoint - currentPosition).magnitude) <= distanceLeft + goalAheadDistance && pathPosition < 1.0f)
            {
                // A sample that is only within the look-ahead margin is skipped without moving the
                // position.
                if (distanceLeft >= distanceToGoal)
                {
                    currentPosition = goalPoint;
                    distanceLeft -= distanceToGoal;
                }

                pathPosition = Mathf.Clamp01(pathPosition + (1.0f / smoothnessFactor));
                goalPoint = Interp(pts, pathPosition, out lowerIdx);
            }

            if (distanceLeft != 0)
            {
                currentPosition = Vector3.MoveTowards(currentPosition, goalPoint, distanceLeft);
            }

            return currentPosition;            
        }

        private static Vector3 SetYto0(Vector3 v)
        {
            v.y = 0;
            return v;
        }

        /// <summary>
        /// Needs at least two points. For 4 points and t 0.5: max is 3, the index is 1 and u is
        /// 0.5. A t of 1 is capped to the last segment with u 1.
        /// </summary>
        public static Vector3 Interp(Vector3[] pts, float t , out int lowerIdx)
        {
            int max = pts.Length - 1;
            int lowerBoundIdx = Mathf.Min(Mathf.FloorToInt(t * max), max - 1);
            float u = t * max - lowerBoundIdx;

            Vector3 cur = pts[lowerBoundIdx];
            Vector3 next = pts[lowerBoundIdx+1];
            var d = cur - next;
            float dmag_cn = d.magnitude;

            // Missing neighbours at either end are mirrored through the endpoint.
            Vector3 back1_cn = lowerBoundIdx == 0 ? cur + (cur - next) : pts[lowerBoundIdx - 1];
            Vector3 back2_cn = lowerBoundIdx == pts.Length - 2 ? next + (next - cur) : pts[lowerBoundIdx + 2];

            // Control points sit 20% of the segment length from each end, along the direction
            // between the surrounding points.
            float weight = 0.2f * dmag_cn;
            var out1 = cur + weight * (next - back1_cn).normalized;
            var in2 = next + weight * (cur - back2_cn).normalized;

            lowerIdx = lowerBoundIdx;
            return CubicBezInterp(cur, next, out1, in2, u);
        }

        public static void GizmoDraw(Vector3[] pts, float t)
        {
            Gizmos.color = Color.white;
            Vector3 p1 = pts[0];
            int steps = 200;
            for (int i = 1; i <= steps; ++i)
            {
                float temp_t = (float)i / (float)steps;
                int lowBoundIdx = 0;
                Vector3 p2 = Interp(pts, temp_t, out lowBoundIdx);

                Gizmos.color = Color.white;
                Gizmos.DrawLine(p2, p1);
                p1 = p2;

                #region look under the hood
                int max = pts.Length - 1;
                int lowerBoundIdx = Mathf.Min(Mathf.FloorToInt(temp_t * max), max - 1);

                Vector3 cur = pts[lowerBoundIdx];
                Vector3 next = pts[lowerBoundIdx + 1];

                float dmag_cn = (cur - next).magnitude;

                Vector3 back1_cn = lowerBoundIdx == 0 ? cur + (cur - next) : pts[lowerBoundIdx - 1];
                Vector3 back2_cn = lowerBoundIdx == pts.Length - 2 ? next + (next - cur) : pts[lowerBoundIdx + 2];

                float weight = 0.2f * dmag_cn;
                Vector3 out1 = cur + weight * (next - back1_cn).normalized;
                Vector3 in2 = next + weight * (cur - back2_cn).normalized;

                Gizmos.color = Color.blue;
                Gizmos.DrawLine(cur, out1);
                Gizmos.DrawLine(in2, out1);
                Gizmos.DrawLine(in2, next);
                #endregion
            }
        }

        /// <summary>
        /// Cubic Bezier in Bernstein form: t 0 gives st and t 1 gives en.
        /// </summary>
        public static Vector3 CubicBezInterp(Vector3 st, Vector3 en,
        Vector3 ctrl1, Vector3 ctrl2, float t)
        {
            float oneMinT = 1f - t;
            return oneMinT * oneMinT * oneMinT * st +
                    3f * oneMinT * oneMinT * t * ctrl1 +
                    3f * oneMinT * t * t * ctrl2 +
                    t * t * t * en;
        }
    }
}
