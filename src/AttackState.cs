/*
 * Drives one attack hitbox through the timing of an animator state. On entry, it collects the
 * AttackTriggers under the animator once. It then runs a coroutine on a MonoBehaviour of the
 * animator's object. The coroutine opens the trigger chosen for the current variant for 0.2
 * seconds at a set fraction of the clip, then ends the attack state when the clip's length has
 * elapsed. Leaving for a different state stops the coroutine and closes any trigger it left open.
 */
using System.Collections;
using UnityEngine;

public class AttackState : RandomState
{
    [Header("Ignore type mistmach, only for triggers renaming")]
    public AttackTrigger[] triggers;
    public System.Collections.Generic.List<string> triggersNames;
    /// <summary>
    /// Maps each variant to an index into triggersNames. activateTimes gives, per variant, the
    /// fraction of the clip that passes before the trigger opens.
    /// </summary>
    public System.Collections.Generic.List<int> variantsTrigger;
    public System.Collections.Generic.List<float> activateTimes;

    IObjectModel creature;
    MonoBehaviour routineHost;
    Coroutine attackRoutine;
    AttackTrigger openTrigger;

    void StopAttacking()
    {
        if (attackRoutine != null && routineHost != null)
            routineHost.StopCoroutine(attackRoutine);
        attackRoutine = null;
        // Closing here matters when the routine is cut off during its 0.2-second window, which
        // would otherwise leave the hitbox active.
        if (openTrigger != null && creature != null && creature.HasAuthority == true)
            openTrigger.Active(false, false);
        openTrigger = null;
    }

    void Awake()
    {
        // Clearing the array makes the first OnStateEnter fill it from the animator's children.
        triggers = null;
    }
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        if (triggers == null)
            triggers = animator.GetComponentsInChildren<AttackTrigger>();
        // Any running routine is stopped first, so re-entering the state never runs two at once.
        StopAttacking();
        routineHost = animator.GetComponent<MonoBehaviour>();
        attackRoutine = routineHost.StartCoroutine(Attacking(stateInfo.length));
        // creature is set after StartCoroutine, which still works because the coroutine yields
        // before its first read of creature.
        creature = animator.GetComponentInParent<IObjectModel>();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        // While the layer still reports this same state, the routine keeps running.
        if (attackRoutine != null && animator.GetCurrentAnimatorStateInfo(layerIndex).fullPathHash != stateInfo.fullPathHash)
        {
            StopAttacking();
            control.TryEndAttackState();
        }
    }

    AttackTrigger GetTrigger()
    {
        if (triggersNames.Count == 0)
            return null;

        string findObjectName = triggersNames[variantsTrigger[variant]];
        foreach (var item in triggers)
        {
            if (item.name == findObjectName)
            {
                return item;
            }
        }

        return null;
    }

    IEnumerator Attacking(float time)
    {
        // For example, a 1.5 s clip with fraction 0.4 opens at 0.6 s, closes at 0.8 s, and waits
        // another 0.7 s, ending at 1.5 s.
        yield return new WaitForSeconds(time * activateTimes[variant]);
        var trigger = GetTrigger();
        if (creature.HasAuthority == true && trigger != null)
            trigger.Active(true, false);
        openTrigger = trigger;
        yield return new WaitForSeconds(0.2f);
        if (creature.HasAuthority == true && trigger != null)
            trigger.Active(false, false);
        openTrigger = null;
        yield return new WaitForSeconds(time * (1 - activateTimes[variant]) - 0.2f);
        attackRoutine = null;
        control.TryEndAttackState();
    }
}
