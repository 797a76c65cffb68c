/*
 * Two-dimensional vector helpers: a signed angle and a rotation in radians, plus copies with one
 * component replaced.
 */
using UnityEngine;

public static class Vector2Extension
{

    /// <summary>
    /// Returns radians, positive when v2 lies counterclockwise of v1, so (1,0) and (0,1) give +π/2.
    /// The clamp keeps rounding from pushing the dot product past ±1, where Acos returns NaN.
    /// </summary>
    public static float SignedAngle(this Vector2 v1, Vector2 v2)
    {
        var v1_norm = v1.normalized;
        var v2_norm = v2.normalized;
        var _dot = Vector2.Dot(v1_norm, v2_norm);

        if (_dot > 1.0f) _dot = 1.0f;
        if (_dot < -1.0f) _dot = -1.0f;

        var _angle = Mathf.Acos(_dot);

        if (Vector2.Dot(new Vector2(-v1_norm.y, v1_norm.x), v2_norm) < 0)
            return -1 * _angle;

        return _angle;
    }

    public static Vector2 Rotate(this Vector2 v, float theta)
    {
        var cos = Mathf.Cos(theta);
        var sin = Mathf.Sin(theta);
        var x = (v.x * cos) - (v.y * sin);
        var y = (v.x * sin) + (v.y * cos);
        var r = new Vector2(x, y);

        return r;
    }

    public static Vector2 WithX(this Vector2 v, float x)
    {
        return new Vector2(x, v.y);
    }

    public static Vector2 WithY(this Vector2 v, float y)
    {
        return new Vector2(v.x, y);
    }
}
