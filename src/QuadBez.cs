/*
 * Evaluates a quadratic Bezier curve from a start point, an end point and one control point, gives
 * its derivative, and draws the curve, its control lines and the velocity at t as editor gizmos.
 */
using UnityEngine;

public static class QuadBez
{
    //t: 0 = st
    //t: 1 = en
    public static Vector3 Interp(Vector3 st, Vector3 en, Vector3 ctrl, float t) {
        float u = 1.0f - t;
        // This is the Bernstein form; at t = 0.5 it weighs st, ctrl and en by 0.25, 0.5 and 0.25.
        return u * u * st
            + 2.0f * u * t * ctrl
            + t * t * en;
    }

    //velocity at time t along the bez curve
    public static Vector3 Velocity(Vector3 st, Vector3 en, Vector3 ctrl, float t) {
        // This is the expanded derivative 2(1-t)(ctrl-st) + 2t(en-ctrl); at t = 0 it gives
        // 2(ctrl-st).
        return (2.0f * st - 4.0f * ctrl + 2.0f * en) * t
            + 2.0f * ctrl - 2.0f * st;
    }

    //gizmo draw
    public static void GizmoDraw(Vector3 st, Vector3 en, Vector3 ctrl, float t) {
        Gizmos.color = Color.red;
        Gizmos.DrawLine( st, ctrl );
        Gizmos.DrawLine( ctrl, en );

        Gizmos.color = Color.white;
        Vector3 oldPos = st;
        int step = 20;
        for (int i=1; i <= step; i++) {
            float ti = (float)i / (float)step;
            Vector3 qb = Interp(st, en, ctrl, ti);
            Gizmos.DrawLine( qb, oldPos );
            oldPos = qb;
        }

        Gizmos.color = Color.blue;
        Vector3 tqb = Interp( st, en, ctrl, t );
        Gizmos.DrawLine( tqb, tqb + Velocity( st, en, ctrl, t ) );
    }
}
