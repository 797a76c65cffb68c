/*
 * Animator state that, on entry, finds the animator's AuraTrigger children once and starts a
 * coroutine. The coroutine switches one trigger on for 0.1 seconds and then asks the control to
 * end the attack. The current variant picks the trigger, through variantsTrigger into
 * triggersNames, and picks the delay, as a fraction of the clip length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AuraTriggerState : RandomState
{
    [Header("Ignore type mistmach, only for triggers renaming")]
    new public AuraTrigger[] triggers;
    public List<string> triggersNames;
    public List<int> variantsTrigger;
    public List<float> activateTimes;
    AIWalker walker;

    void Awake ()
    {
        // Clearing the array makes the first OnStateEnter fill it from the animator's children.
        triggers = null;
    }
    
	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        if (triggers == null)
            triggers = animator.GetComponentsInChildren<AuraTrigger>();

        animator.GetComponent<MonoBehaviour> ().StartCoroutine (Attacking (stateInfo.length));
        walker = animator.GetComponent<AIWalker>();
    }

    AuraTrigger GetTrigger()
    {
        if (triggersNames.Count == 0)
            return null;
        var name = triggersNames[variantsTrigger[variant]];
        foreach (var trigger in triggers)
        {
            if (trigger.name == name)
                return trigger;
        }
        return null;
    }

    IEnumerator Attacking (float time)
    {
        // With a 2-second clip and activateTimes[variant] of 0.4, the trigger switches on 0.8
        // seconds after entry.
        yield return new WaitForSeconds (time * activateTimes[variant]);
        var trigger = GetTrigger();
        if (trigger != null)
            trigger.Active(true);
        yield return new WaitForSeconds(0.1f);
        if (trigger != null)
            trigger.Active(false);
        control.TryEndAttackState ();
    }
}
