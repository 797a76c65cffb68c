/*
 * A hittable object model that plays its "Hit" animation on each hit RPC, after the base handling,
 * and ignores health changes.
 */
using UnityEngine;

public class Dummy : ObjectModel
{
    private Animator animator;

    protected void Start()
    {
        animator = GetComponent<Animator>();
    }

    protected override void ReceiveGetHitRpc(Transport.ObjModelGetHitRpc rpc)
    {
        base.ReceiveGetHitRpc(rpc);

        // The trigger is reset before being set, so each hit starts it fresh.
        animator.ResetTrigger("Hit");
        animator.SetTrigger("Hit");
    }

    protected override void HealtChanged(Stat health)
    { }
}
