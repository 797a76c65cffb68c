using UnityEngine;

/// <summary>
/// Marks the trigger collider of an item model; projectiles and thrown items pass through it.
/// </summary>
public class ItemModelTrigger : MonoBehaviour
{
}
