using UnityEngine;

/// <summary>
/// Maths functions for a Cubic Bezier Curve
/// </summary>
public static class CubicBez
{
    /// <summary>
    /// Calculate a point on the line at ratio t
    /// </summary>
    /// <param name="st">Start point</param>
    /// <param name="en">End point</param>
    /// <param name="ctrl1">Control point 1</param>
    /// <param name="ctrl2">Control point 2</param>
    /// <param name="t">ratio along line</param>
    /// <returns>point on the cubic Bézier curve at ratio t</returns>
    public static Vector3 Interp(Vector3 st, Vector3 en, Vector3 ctrl1, Vector3 ctrl2, float t)
    {
        // Bernstein form with u = 1 - t; t = 0 gives st and t = 1 gives en, and values outside
        // 0..1 extrapolate past the endpoints.
        float u = 1f - t;
        return u*u*u*st + 3f*u*u*t*ctrl1 + 3f*u*t*t*ctrl2 + t*t*t*en;
    }

    /// <summary>
    /// Velocity at ratio t on the cubic Bézier curve
    /// </summary>
    /// <param name="st">Start point</param>
    /// <param name="en">End point</param>
    /// <param name="ctrl1">Control point 1</param>
    /// <param name="ctrl2">Control point 2</param>
    /// <param name="t">ratio along line</param>
    /// <returns>velocity at ratio t</returns>
    public static Vector3 Velocity(Vector3 st, Vector3 en, Vector3 ctrl1, Vector3 ctrl2, float t)
    {
        // Derivative of Interp with respect to t, expanded as a quadratic; at t = 0 it is 3*(ctrl1
        // - st), so its length scales with the curve size rather than being a unit direction.
        return (-3f*st + 9f*ctrl1 - 9f*ctrl2 + 3f*en)*t*t + (6f*st - 12f*ctrl1 + 6f*ctrl2)*t - 3f*st + 3f*ctrl1;
    }

    /// <summary>
    /// Draw the cubic Bézier curve in the editor with gizmos
    /// </summary>
    /// <param name="st">Start point</param>
    /// <param name="en">End point</param>
    /// <param name="ctrl1">Control point 1</param>
    /// <param name="ctrl2">Control point 2</param>
    /// <param name="t">ratio along line</param>
    public static void GizmoDraw(Vector3 st, Vector3 en, Vector3 ctrl1, Vector3 ctrl2, float t)
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(st, ctrl1);
        Gizmos.DrawLine(ctrl2, en);
        Gizmos.color = Color.white;
        // Start from start point
        Vector3 prevPt = st;
        // Twenty straight segments approximate the curve, so tight bends look faceted in the
        // editor.
        for (int i=1; i<=20; i++)
        {
            float thisT = i/20f;
            Vector3 pt = Interp(st, en, ctrl1, ctrl2, thisT);
            // Draw line from previous point to target point
            Gizmos.DrawLine(pt, prevPt);
            prevPt = pt;
        }

        Gizmos.color = Color.blue;
        Vector3 interpPt = Interp(st, en, ctrl1, ctrl2, t);
        // The blue line shows the raw velocity at t, not a normalised tangent.
        Gizmos.DrawLine(interpPt, interpPt+Velocity(st,en,ctrl1,ctrl2,t));
    }
}
/// <summary>
/// Maths functions for a Catmull Rom Spline (a set of connected cubic Bezier curves)
/// </summary>
public static class CRSpline 
{
    /// <summary>
    /// Needs at least 4 points: the first and last only shape the ends, so the curve runs from
    /// pts[1] to pts[Length-2]. With 6 points there are 3 sections and t = 0.5 maps to section 1 at
    /// local u = 0.5.
    /// </summary>
    public static Vector3 Interp(Vector3[] pts, float t)
    {
        int numSections = pts.Length - 3;
        // Clamping keeps t = 1 inside the last section (u becomes 1) instead of indexing past the
        // array.
        int tSec = Mathf.Min(Mathf.FloorToInt(t*numSections),numSections-1);
        float u = t*numSections - tSec;
        Vector3 a = pts[tSec+0];
        Vector3 b = pts[tSec+1];
        Vector3 c = pts[tSec+2];
        Vector3 d = pts[tSec+3];
        return .5f * (
                        (-a + 3f * b - 3f * c + d) * (u * u * u)
                        + (2f * a - 5f * b + 4f * c - d) * (u * u) 
                        + (-a + c) * u 
                        + 2f * b
                    );	
    }

    /// <summary>
    /// Picks the section by chord length instead of an equal share of t, so sections with far-apart
    /// points take a larger share of t.
    /// </summary>
    public static Vector3 InterpConstantSpeed(Vector3[] pts, float t)
    {
        int numSections = pts.Length - 3;

        float totLength = 0;
        // Holds every gap between neighbours, including both end gaps; only indices 1..numSections
        // are read below.
        float[] sectionLength = new float[pts.Length-1];
        for (int i=0;i<pts.Length-1;i++)
        {
            float sampleLength = (pts[i+1]-pts[i]).magnitude;
            sectionLength[i] = sampleLength;
            if (i>=1 && i<=numSections)
                totLength += sampleLength;
        }

        // Starts at 1 because pts[0] is only a control point; measured distance therefore excludes
        // the first gap.
        int currSection = 1;
        float currSectionStart=0;
        double u=0;
        do
        {
            double startRatio = currSectionStart/totLength;
            double endRatio = (currSectionStart + sectionLength[currSection])/totLength;
            // Local position within the current section; falls in 0..1 only for the section
            // containing t.
            u = (t-startRatio)/(endRatio-startRatio);
            if (u>=0 && u<=1)
                break;

            currSectionStart += sectionLength[currSection];
            currSection++;
        }
        while (currSection<numSections+1);
        currSection = Mathf.Min(currSection, numSections);
        // Normalised by the length of sections 1..numSections, so t = 1 reaches pts[Length-2];
        // the clamp stops extrapolation.
        u = Mathf.Clamp01((float)u);
        Vector3 a = pts[currSection-1];
        Vector3 b = pts[currSection];
        Vector3 c = pts[currSection+1];
        Vector3 d = pts[currSection+2];
        return .5f * (
            (-a + 3f * b - 3f * c + d) * (float)(u * u * u)
            + (2f * a - 5f * b + 4f * c - d) * (float)(u * u) 
            + (-a + c) * (float)u
            + 2f * b
        );
    }

    /// <summary>
    /// Derivative with respect to the local u, not t; multiply by numSections for the rate per unit
    /// t.
    /// </summary>
    public static Vector3 Velocity(Vector3[] pts, float t)
    {
        int numSections = pts.Length - 3;
        int tSec = Mathf.Min(Mathf.FloorToInt(t*numSections),numSections-1);
        float u = t*numSections - tSec;
        Vector3 a = pts[tSec+0];
        Vector3 b = pts[tSec+1];
        Vector3 c = pts[tSec+2];
        Vector3 d = pts[tSec+3];
        return 1.5f*(-a + 3f*b - 3f*c + d)*(u*u) 
            + (2f*a - 5f*b + 4f*c - d)*u 
            + .5f*c - .5f*a;
    }

    public static void GizmoDraw(Vector3[] pts, float t)
    {
        Gizmos.color = Color.white;
        // Start from start point
        Vector3 prevPt = Interp(pts, 0);
        for (int i=1; i<=20; i++)
        {
            float thisT = i/20f;
            Vector3 pt = Interp(pts, thisT);
            // Draw line from previous point to target point
            Gizmos.DrawLine(pt, prevPt);
            prevPt = pt;
        }

        Gizmos.color = Color.blue;
        Vector3 interpPt = Interp(pts, t);
        Gizmos.DrawLine(interpPt, interpPt+Velocity(pts,t));
    }
}
