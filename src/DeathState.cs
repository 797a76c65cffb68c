/*
 * Overrides the exit callback with an empty body, so no base exit handling runs.
 */
using UnityEngine;

public class DeathState : RandomState
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
