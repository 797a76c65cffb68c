// Stand-in for the Debug Drawing Extension package's DebugExtension: debug drawing, which draws nothing here.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawArrow(Vector3 position, Vector3 direction, Color color, float duration)
    {
    }

    public static void GLDrawPoint(Vector3 position, Quaternion rotation, Color color, Camera camera)
    {
    }

    public static void GizmosDrawPoint(Vector3 position, Quaternion rotation, Color color)
    {
    }
}
