/*
 * Vector3 helpers: copies with one component replaced, a random horizontal offset, and
 * local-to-world placement.
 */
using UnityEngine;


public static class Vector3Extension
{
    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 WithY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 WithZ(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 Random(this Vector3 v, float range)
    {
        // The offset lies in the XZ plane at exactly the given range, and y is unchanged.
        return v + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized * range;
    }

    public static Vector3 RelativeTo(this Vector3 value, Vector3 position, Quaternion rotation)
    {
        // Treats value as an offset in the frame given by position and rotation.
        return position + rotation * value;
    }
}
