/*
 * On state entry, picks a random variant and writes it to the named animator float, scaled into
 * 0..1, through IControl. Entering via a transition whose user name equals the parameter resets
 * that float to 0 instead.
 */
using UnityEngine;

public class RandomState : StateMachineBehaviour
{
    public string parameter;
    public int variants;
    public bool includeFirst = true;

    public int variant;

    public float distance;

    protected IControl control;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (control == null)
        {
            control = animator.GetComponentInParent<IControl>();
        }

        var transition = animator.GetAnimatorTransitionInfo(layerIndex);
        if (transition.IsUserName(parameter))
        {
            control.TrySetFloat(parameter, 0f);
            return;
        }

        // Range is exclusive at the top, so variants 4 gives 0-3, or 1-3 without includeFirst.
        variant = Random.Range(includeFirst ? 0 : 1, variants);
        // The variant is normalized by variants - 1; for example, variant 2 of 4 gives 2/3 ≈
        // 0.667, and the last variant gives 1.
        var value = 1f * variant / (variants - 1);

        // For this parameter a variant is still picked and stored in variant, but it is not
        // written to the animator.
        if (parameter != "YetiJumpVariant")
        {
            control.TrySetFloat(parameter, value);
        }
    }
}
