/*
 * A tree resource that falls and then disappears. Hits shake it and record the hit point. On death
 * the authority makes the body physical and pushes it: from the attacker toward the hit point when
 * a player struck, otherwise along world x. Transform sync is enabled only while dead. The death
 * event removes the Tree component and starts a timer that turns off the collider after 6 seconds
 * and has the authority remove the object 3 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NetObjects;
using Transport;

public class WoodResource : BaseResource
{
    private const float fallTime = 6f;
    private const float disapperTime = 3f;

    private Rigidbody m_Rigidbody;
    private Rigidbody Rigidbody => m_Rigidbody ?? (m_Rigidbody = GetComponent<Rigidbody>());

    private Collider m_Collider;
    private Collider Collider => m_Collider ?? (m_Collider = GetComponent<Collider>());

    private Shaker m_Shaker;
    private Shaker Shaker => m_Shaker ?? (m_Shaker = GetComponent<Shaker>());

    private Tree m_Tree;
    /// <summary>
    /// Uses a Tree found in the children, otherwise adds one to the first child; here it is looked
    /// up only to be destroyed on death.
    /// </summary>
    private Tree Tree => m_Tree ?? (m_Tree = GetComponentInChildren<Tree>() ?? transform.GetChild(0).gameObject.AddComponent<Tree>());

    private NetTransformBehaviour m_NetTransform;
    private NetTransformBehaviour NetTransform => m_NetTransform ?? (m_NetTransform = GetComponent<NetTransformBehaviour>());

    /// <summary>
    /// Point of the latest hit command; AuthDie uses it both for the push direction and as the
    /// point where the force is applied.
    /// </summary>
    private Vector3 m_LastHit;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Collider.enabled = true;
    }

    protected override void ReceiveGetHitCmd(ObjModelGetHitCmd cmd)
    {
        base.ReceiveGetHitCmd(cmd);
        m_LastHit = cmd.Point;
    }

    protected override void ReceiveGetHitRpc(ObjModelGetHitRpc rpc)
    {
        base.ReceiveGetHitRpc(rpc);

        Shaker.Shake();
    }

    protected override void AuthDie()
    {
        base.AuthDie();

        Rigidbody.isKinematic = false;

        var creature = Locator.ObjectCreator.Get<IObjectModel>(Data.LastAttacker);

        if (creature is Player player)
        {
            Rigidbody.AddForceAtPosition((m_LastHit - creature.transform.position).normalized * 50f, m_LastHit);

            // A killing blow with the bare hand prompts the FirstWood thought for that player.
            if (player.equipment.WeaponData == Weapon.hand)
            {
                player.MindSystem.Think("FirstWood");
            }
        }
        else
        {
            Rigidbody.AddForceAtPosition(Vector3.right * 50f, m_LastHit);
        }

        AuthThrowBonus();
    }

    protected override void HandleDeadState(bool dead)
    {
        base.HandleDeadState(dead);

        if (NetTransform != null)
        {
            // Sync is on only while dead, when the body moves under physics.
            NetTransform.EnableSync = dead;
        }

        if (dead)
        {
            Shaker.Stop();
        }
    }

    protected override void HandleDeadChangeEvent(ObjModelDeadChange rpc)
    {
        base.HandleDeadChangeEvent(rpc);

        if (rpc.Dead)
        {
            Destroy(Tree);

            StartCoroutine(Dying());
        }
    }

    private IEnumerator Dying()
    {
        yield return new WaitForSeconds(fallTime);

        Collider.enabled = false;

        yield return new WaitForSeconds(disapperTime);

        Debug.Log("Removing wood resource after death");

        if (HasAuthority)
        {
            Remove();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only a fallen tree plays a sound when it touches a trigger.
        if (Dead)
        {
            Sound.CmdPlay(SoundType.Stones);
        }
    }
}
