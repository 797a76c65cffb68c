/*
 * Finds a descendant by name, trying Find on this transform first and then searching each child's
 * subtree depth-first, and returns null when none matches.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static Transform FindRecursive(this Transform transform, string name)
    {
        Transform child = transform.Find(name);
        if (child == null) {
            foreach (Transform c in transform) {
                child = c.FindRecursive(name);
                if (child != null)
                    break;
            }
        }
        return child;
    }
}
