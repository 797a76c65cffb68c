/*
 * Turns a thrown-item hit reported to this object into a hit command for the object that was
 * struck, with the damage computed here.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class TurretThrowHitHandler : NetBehaviourWithoutData
{
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<ObjModelThrowHitCmd>(ReciveThrowHitCmd);
    }

    protected virtual void ReciveThrowHitCmd(ObjModelThrowHitCmd cmd)
    {
        // Only the authority computes damage; elsewhere the command is logged as an error and
        // dropped.
        if (!HasAuthority)
        {
            Debug.LogError("Can't throw hit without authority!");
            return;
        }

        var damage = 0f;

        // Items that are not weapons deal 0 damage; weapons roll a random value between tmin and
        // tmax.
        if (Weapon.Has(cmd.ItemId))
        {
            var weapon = Weapon.Info(cmd.ItemId);
            damage += UnityEngine.Random.Range(weapon.tmin, weapon.tmax);
        }

        SendCommand(new ObjModelGetHitCmd
        {
            Receiver = (uint)cmd.HitReceiver,
            Point = cmd.Point,
            Damage = damage,
            IsCrit = false,
            IsMiss = false,
            Attacker = UID,
            IsThrowHit = true,
            ItemId = cmd.ItemId
        });
    }
}
