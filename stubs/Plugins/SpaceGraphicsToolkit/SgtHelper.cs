// Stand-in for Space Graphics Toolkit's SgtHelper: the few static helpers its components call.
using UnityEngine;

public static class SgtHelper
{
    public static GameObject CloneGameObject(GameObject source, Transform parent, bool keepWorldPosition)
    {
        return Object.Instantiate(source, parent, keepWorldPosition);
    }

    public static void SetPosition(Transform transform, Vector3 position)
    {
        transform.position = position;
    }

    public static void SetLocalPosition(Transform transform, Vector3 localPosition)
    {
        transform.localPosition = localPosition;
    }

    // Moves current toward target by a frame-rate independent share: 1 - e^(-dampening * deltaTime).
    public static Vector3 Dampen3(Vector3 current, Vector3 target, float dampening, float deltaTime)
    {
        return Vector3.Lerp(current, target, 1.0f - System.MathF.Exp(-dampening * deltaTime));
    }

    public static void Destroy(Object o)
    {
        Object.Destroy(o);
    }
}
