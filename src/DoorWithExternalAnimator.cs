/*
 * A door driven by an Animator assigned in the Inspector instead of one found in its children.
 */
using UnityEngine;

public class DoorWithExternalAnimator : Door
{
    [SerializeField]
    private Animator m_ExternalAnimator;

    protected override Animator Animator
    {
        get
        {
            return m_ExternalAnimator;
        }
    }
}
