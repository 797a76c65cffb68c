/*
 * Bridges animation events on a player's model to the Player's control, equipment and sound. Start
 * finds the Player above and the Animator below. When hit colliders are set, it gives each one an
 * AttackTrigger and hands the same two lists to a helper on the Animator's object, where animation
 * events are received. Most event methods act only when the Player has authority: they open or
 * close triggers by index, or report shoot, aim and throw milestones to Player.Control. Equipping
 * a weapon puts it at index 0 of both lists, and unequipping removes that slot.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationHealper : MonoBehaviour
{
    public List<Collider> HitColliders = new List<Collider>();
    /// <summary>
    /// Indexed by the int that EnableCollider and DisableCollider receive. While a weapon is
    /// equipped, index 0 is its trigger and the earlier entries are shifted up by one.
    /// </summary>
    public List<AttackTrigger> AttackTriggers = new List<AttackTrigger>();

    Player Player;
    AttackTrigger EquippedWeapon;
    
    void Start()
    {
        Player = GetComponentInParent<Player>();
        
        var animator = GetComponentInChildren<Animator>();
        // Animation events reach components on the Animator's object, so a helper there is given
        // these same HitColliders and AttackTriggers lists.
        if (HitColliders != null && HitColliders.Count > 0 && animator != null)
        {
            var healHelper = animator.GetComponent<AnimationHealper>();
            if (healHelper == null)
            {
                healHelper = animator.gameObject.AddComponent<AnimationHealper>();
            }
            
            foreach (var item in HitColliders)
            {
                var trigger = item != null ? item.gameObject.GetComponent<AttackTrigger>() : null;
                // Colliders that already carry an AttackTrigger reuse it; each trigger is listed once.
                if (item != null && !AttackTriggers.Contains(trigger))
                {
                    AttackTriggers.Add(trigger ? trigger : item.gameObject.AddComponent<AttackTrigger>());
                }
            }
            // The lists are passed by reference, so later Insert and RemoveAt calls through either
            // component change what both of them see.
            healHelper.HitColliders = HitColliders;
            healHelper.AttackTriggers = AttackTriggers;
        }
        // Start always leaves the player standing and sends the AfterCrash thought through
        // Standed.
        Standed();
        // The camera zoom happens only for the copy this client controls.
        if (Player.HasAuthority)
            BrandNewUI.CameraMovement.instance.ZoomOut();
    }

    public void EquipNewWeapon(GameObject weapon)
    {
        // Every trigger is switched off first, so no hitbox stays open while the indices shift.
        AttackTriggers.ForEach(x => x.Active(false, false));
        
        // The weapon object must carry a Collider. The collider and the new AttackTrigger both go
        // to index 0, which keeps the two lists aligned for index-based calls.
        var weaponCollider = weapon.GetComponent<Collider>();
        HitColliders.Insert(0, weaponCollider);
        //Don't infuence stats behaviour
        weaponCollider.enabled = false;
        
        EquippedWeapon = weapon.AddComponent<AttackTrigger>();
        AttackTriggers.Insert(0, EquippedWeapon);
    }
    
    private List<string> HitableTags = new List<string>() {"Enemy", "Mining", "Player" };

    public void UnequipWeapon()
    {
        // If this instance equipped nothing, index 0 is an ordinary hitbox, so nothing is removed.
        if (!EquippedWeapon)
            return;
        AttackTriggers.RemoveAt(0);
        HitColliders.RemoveAt(0);
        EquippedWeapon = null;
    }

    public void EnableCollider(int index)
    {
        EnableCollider(index, false);
    }

    public void EnableColliderStrong(int index)
    {
        EnableCollider(index, true);
    }

    /// <summary>
    /// Runs only on the authoritative copy. It plays the swing sound, then opens the trigger at
    /// index, with strong passed as Active's second flag. An index past the end or a null slot
    /// opens nothing: with two triggers, index 2 only plays the sound.
    /// </summary>
    void EnableCollider(int index, bool strong)
    {
        if (!Player.HasAuthority)
            return;
        if (Player.Sound)
        {
            Player.Sound.CmdPlay(SoundType.PlayerSwing, 10);
        }
        if (AttackTriggers.Count > index && AttackTriggers[index] != null)
        {
            AttackTriggers[index].Active(true, strong);
        }
    }
    public void DisableCollider(int index)
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        if (AttackTriggers.Count > index && AttackTriggers[index] != null)
        {
            AttackTriggers[index].Active(false, false);
        }
    }

    /// <summary>
    /// The branches are split: non-authoritative copies only play the pistol sound when the
    /// weapon's hit type is Pistol, while the authoritative copy only reports that the shot
    /// animation finished.
    /// </summary>
    public void Shoot()
    {
        if (!Player.HasAuthority)
        {
            if (Player.equipment.WeaponData != null && Player.equipment.WeaponData.hit == WeaponHit.Pistol)
            {
                if (Player.Sound)
                {
                    Player.Sound.CmdPlay(SoundType.PlayerShootPistol, 30);
                }
            }
        }
        else
        {
            Player.Control.ShootProjectileAnimationComplete();
        }
    }

    /// <summary>
    /// This method and the three after it each forward one aiming or shooting milestone to
    /// Player.Control, and only on the authoritative copy.
    /// </summary>
    public void BowstringReady()
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.AuthBowStringReady();
    }

    public void CanShoot()
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.AuthAimingAnimationEnded();
    }

    public void DisaimComplete()
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.AuthDisaimingAnimationComplete();
    }

    public void CanShootTwice()
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.AuthShootRecoilAnimationComplete();
    }

    public void StartShoot()
    {
        Player.equipment.WeaponTransfrom.GetComponentInChildren<Animator>().SetTrigger("Shot");
    }

    /// <summary>
    /// Animator triggers stay set until something consumes them. Shot and CancelCharge are cleared
    /// before Prepare so that a stale one cannot fire once aiming begins.
    /// </summary>
    public void StartAim()
    {
        var animator = Player.equipment.WeaponTransfrom.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.ResetTrigger("Shot");
            animator.ResetTrigger("CancelCharge");
            animator.SetTrigger("Prepare");
        }
    }

    public void ThrowItem()
    {
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.AuthThrowComplete();
    }

    public void ThrowItemStrong()
    {
        // The weapon is hidden on every copy so the throw looks the same everywhere. Only the
        // authoritative copy completes the throw itself.
        Player.equipment.SetWeaponShown(false);
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.ThrowCurrentWeaponAnimationComplete();
    }

    public void ThrowHandStone()
    {
        Player.equipment.SetWeaponShown(false);
        if (!Player.HasAuthority)
        {
            return;
        }
        Player.Control.ThrowCurrentWeaponAnimationComplete();
    }

    /// <summary>
    /// Shows the weapon again after ThrowItemStrong or ThrowHandStone hid it.
    /// </summary>
    public void ThrowEnd()
    {
        Player.equipment.SetWeaponShown(true);
    }

    public void OnLie()
    {
        Player.Control.TrySetLying();
    }

    public void Standed()
    {
        Player.Control.TrySetStanding();
        Player.MindSystem.Think("AfterCrash", Player != null, false, null);
    }

    public void OnRisen()
    {
        Player.Control.TrySetStanding();
    }
}
