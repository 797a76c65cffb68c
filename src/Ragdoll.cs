using UnityEngine;

/// <summary>
/// The physics bodies of an actor's skeleton: active, they fall freely instead of following the
/// animation.
/// </summary>
public class Ragdoll : MonoBehaviour
{
    public void Active(bool active)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
            animator.enabled = !active;
        SetKinematic(!active);
    }

    public void SetKinematic(bool kinematic)
    {
        foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>(true))
            body.isKinematic = kinematic;
    }
}
