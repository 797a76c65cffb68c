/*
 * When the animator leaves this state, calls TryEndAttackState on the IControl found on the
 * animator's object or its parents; that delegate is looked up once, on the first entry.
 */
using UnityEngine;

public class AttackStateAnimation : StateMachineBehaviour
{

    private delegate void AttackEndDelegate();
    AttackEndDelegate endDelegate;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The lookup runs only while the delegate is unset, so later entries reuse the first
        // IControl found.
        if(endDelegate == null)
            endDelegate = animator.GetComponentInParent<IControl>().TryEndAttackState;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(endDelegate != null)
            endDelegate();
    }
}
