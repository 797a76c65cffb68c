using UnityEngine;

/// <summary>
/// Marks a creature that keeps its health on its own model; the creatures require it on their
/// object.
/// </summary>
public class BaseHealth : MonoBehaviour
{
}
