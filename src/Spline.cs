using UnityEngine;

/// <summary>
/// How a value speeds up along 0..1.
/// </summary>
public enum EasingType
{
    Linear,
    Sine,
    Quadratic,
    Cubic
}

/// <summary>
/// A point along a path of any length: two points are a line, three a quadratic and four a cubic
/// Bézier curve, more a Catmull Rom spline.
/// </summary>
public static class Spline
{
    /// <summary>
    /// t is clamped to 0..1 and eased at the start (easeIn), the end (easeOut) or both before the
    /// curve is evaluated.
    /// </summary>
    public static Vector3 Interp(Vector3[] pts, float t, EasingType ease = EasingType.Linear, bool easeIn = true, bool easeOut = true)
    {
        t = Ease(Mathf.Clamp01(t), ease, easeIn, easeOut);
        switch (pts.Length)
        {
            case 1: return pts[0];
            case 2: return Vector3.Lerp(pts[0], pts[1], t);
            case 3: return QuadBez.Interp(pts[0], pts[2], pts[1], t);
            case 4: return CubicBez.Interp(pts[0], pts[3], pts[1], pts[2], t);
            default: return CRSpline.Interp(pts, t);
        }
    }

    private static float Ease(float t, EasingType ease, bool easeIn, bool easeOut)
    {
        if (easeIn && easeOut)
            return t < 0.5f ? 0.5f * EaseIn(2f * t, ease) : 1f - 0.5f * EaseIn(2f - 2f * t, ease);
        if (easeIn)
            return EaseIn(t, ease);
        if (easeOut)
            return 1f - EaseIn(1f - t, ease);
        return t;
    }

    private static float EaseIn(float t, EasingType ease)
    {
        switch (ease)
        {
            case EasingType.Sine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case EasingType.Quadratic: return t * t;
            case EasingType.Cubic: return t * t * t;
            default: return t;
        }
    }
}
