using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's controller. PlayerInputController writes the input fields each frame; with
/// authority the control moves and turns the player, spends stamina on sprints and strong
/// attacks, and drives the animator's states, each of which blocks moving or attacking while it
/// lasts.
/// </summary>
public class PlayerControl : Control<PlayerControlData>
{
    [SerializeField]
    private float m_SprintFactor = 1.5f;

    [SerializeField]
    private float m_ThrowForce = 10f;

    [SerializeField]
    private float m_FlareGunTime = 2f;

    [SerializeField]
    private float m_ShotForce = 30f;

    [SerializeField]
    private float m_Gravity = -9.81f;

    public Vector3 MoveDirection;
    public float MoveAngle;
    public float RotateAngle;
    public Vector3 LookDirection;
    public Vector3 AimPoint;
    public float MoveIntensity;
    public bool LeftActionInput;
    public bool RightActionInput;
    public bool Sprint;

    /// <summary>
    /// Texts for the local player's notifications (PlayerNotifications shows them).
    /// </summary>
    public event Action<string> NotificationCalled = a => { };

    private Player m_Player;
    private Action m_ThrowAction;
    private StaminaController m_StaminaController;

    /// <summary>
    /// Made on first use from the player's stamina stats.
    /// </summary>
    public StaminaController StaminaController
    {
        get
        {
            if (m_StaminaController == null)
            {
                m_StaminaController = new StaminaController(transform,
                    () => CanMove && Standing && MoveDirection != Vector3.zero,
                    () => Player.equipment.WeaponItemModel,
                    Player.GetStat(StatType.Stamina),
                    Player.GetStat(StatType.StaminaRecovery),
                    Player.GetStat(StatType.StrongAttackStaminaCharge),
                    Player.GetStat(StatType.SprintStamina),
                    Player.GetStat(StatType.StaminaMax));
                m_StaminaController.OnStartChargeStrongAttack = () => AuthSetBool("Charge", true);
                m_StaminaController.OnFinishStrongAttack = OnFinishStrongAttack;
            }
            return m_StaminaController;
        }
    }

    public bool Standing => Data.Standing;
    public bool IsMoving => Data.IsMoving;
    public bool InMeleeAttackNow => Data.Attacking;
    public bool InAiming => Data.CanShoot;
    public bool InSprint => StaminaController.InSprint;
    public bool InStrongAttackCharge => StaminaController.InStrongAttackCharge;
    public override bool IsSprint => InSprint;

    private Player Player => m_Player ?? (m_Player = GetComponent<Player>());

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!HasAuthority)
            return;

        StaminaController.WantsToSprint = Sprint;
        StaminaController.WantsToThrowWeapon = LeftActionInput;
        StaminaController.Update(Time.deltaTime);
        AuthUpdateAiming();
    }

    private bool HoldsRangeWeapon => Player.equipment.WeaponData != null && Player.equipment.WeaponData.isRange;

    /// <summary>
    /// A ranged weapon aims while the right button is held (the "Aim" bool); the aiming animation's
    /// event allows the shot (CanShoot). Letting go lowers it.
    /// </summary>
    private void AuthUpdateAiming()
    {
        bool aiming = HoldsRangeWeapon && RightActionInput && CanAttack && Standing;
        if (GetBool("Aim") != aiming)
            AuthSetBool("Aim", aiming);
        if (!aiming && Data.CanShoot)
            SetAiming(false, false);
    }

    /// <summary>
    /// The ammunition of the ranged weapon: the equipped arrows if the weapon takes them, else the
    /// first of its ammunition in the inventory; null when there is none.
    /// </summary>
    private Item FindAmmo(Weapon weapon)
    {
        Item arrows = Player.equipment.GetItem(ItemType.Arrow);
        if (arrows != null && Array.IndexOf(weapon.ammos, arrows.id) >= 0)
            return arrows;
        foreach (string ammo in weapon.ammos)
        {
            if (Player.Inventory.GetTotalItemCount(ammo) > 0)
                return new Item(ammo, 1);
        }
        return null;
    }

    /// <summary>
    /// Shoots one ammunition forward as a thrown attack (its hit deals the ammunition's throw damage
    /// times the range modifier); without ammunition nothing happens.
    /// </summary>
    private void AuthShoot()
    {
        Weapon weapon = Player.equipment.WeaponData;
        Item ammo = FindAmmo(weapon);
        if (ammo == null)
            return;
        Item arrows = Player.equipment.GetItem(ItemType.Arrow);
        if (ammo == arrows)
        {
            if (--arrows.Count > 0)
                Player.equipment.AuthEquip(arrows, DoubleSlotType.None);
            else
                Player.equipment.AuthPop(ItemType.Arrow);
        }
        else
        {
            Player.Inventory.AuthRemoveSingleSlot(ammo.id, 1);
        }
        SetAiming(false, false);
        AuthSetTrigger("Shoot");
        ItemModel.Throw(Locator.ObjectCreator, new Item(ammo.id, 1), Player.equipment.PalmLeft.position - transform.position, transform.forward * m_ShotForce, this, true);
    }

    /// <summary>
    /// Moves along direction at the speed stat times intensity (more while sprinting), falling
    /// while off the ground; returns the speed.
    /// </summary>
    public override float AuthMove(Vector3 direction, float intensity)
    {
        if (!HasAuthority)
            return 0f;

        float speed = CanMove && Standing ? SpeedStat.value * intensity * (InSprint ? m_SprintFactor : 1f) : 0f;
        Data.FallVelocity = IsGrounded ? 0f : Data.FallVelocity + m_Gravity * Time.deltaTime;
        Controller.Move((direction * speed + Vector3.up * Data.FallVelocity) * Time.deltaTime);

        Data.IsMoving = speed > 0f && direction != Vector3.zero;
        if (Data.IsMoving)
            Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(InSprint ? NetObjects.TutorialEventType.Sprint : NetObjects.TutorialEventType.Move));
        Data.MoveIntensity = intensity;
        SetDirty();
        return speed;
    }

    /// <summary>
    /// Faces angle (degrees around up); the legs keep the move angle relative to it.
    /// </summary>
    public override void AuthRotate(float angle, float moveAngle)
    {
        if (!HasAuthority || IsRotationBlocked)
            return;

        transform.rotation = Quaternion.Euler(0f, angle, 0f);
        Data.LegOrientation = Mathf.DeltaAngle(angle, moveAngle);
        SetDirty();
    }

    public override void AuthAttack()
    {
        base.AuthAttack();
        Data.Attacking = true;
        SetDirty();
    }

    protected override void AuthEndAttackState()
    {
        base.AuthEndAttackState();
        Data.Attacking = false;
        SetDirty();
    }

    /// <summary>
    /// A regular attack waits for a strong attack's charge and cool-down.
    /// </summary>
    public void Input_OnAttack()
    {
        if (HasAuthority && InAiming)
            AuthShoot();
        else if (HasAuthority && CanAttack && Standing && StaminaController.AllowsRegularAttack)
            AuthAttack();
    }

    public void Input_OnAttackCancel()
    {
        LeftActionInput = false;
        SecondaryAttackUp();
    }

    /// <summary>
    /// The right button charges a strong attack, but a ranged weapon aims instead.
    /// </summary>
    public void SecondaryAttackDown()
    {
        StaminaController.WantsToChargeStrongAttack = CanAttack && !HoldsRangeWeapon;
    }

    public void SecondaryAttackUp()
    {
        StaminaController.WantsToChargeStrongAttack = false;
    }

    private void OnFinishStrongAttack(StrongAttackResult result)
    {
        AuthSetBool("Charge", false);
        if (result == StrongAttackResult.SuccessMelee)
            AuthSetTrigger("StrongAttack");
        else if (result == StrongAttackResult.SuccessThrow)
            AuthSetTrigger("ThrowWeapon");
    }

    /// <summary>
    /// Throws the equipped weapon forward as an attack (the strong attack's throw).
    /// </summary>
    public void ThrowCurrentWeaponAnimationComplete()
    {
        Item weapon = Player.equipment.EquippedWeapon;
        if (!HasAuthority || weapon == null)
            return;

        // Equipment's pop (of the weapon in hand) tells the UI that the weapon has left its slot.
        Player.equipment.AuthPop(ItemType.Weapon);
        ItemModel.Throw(Locator.ObjectCreator, weapon, Player.equipment.PalmLeft.position - transform.position, transform.forward * m_ThrowForce, this, true);
    }

    /// <summary>
    /// Plays the throw; onThrown runs when the animation releases the item.
    /// </summary>
    public void AuthThrow(Action onThrown)
    {
        if (!HasAuthority || !CanAttack)
            return;

        m_ThrowAction = onThrown;
        AuthSetCanAttack(AttackBlocker.Throw, false);
        Data.CanThrow = true;
        SetDirty();
        AuthSetTrigger("Throw");
    }

    public void AuthThrowComplete()
    {
        Action thrown = m_ThrowAction;
        m_ThrowAction = null;
        AuthSetCanAttack(AttackBlocker.Throw, true);
        Data.CanThrow = false;
        SetDirty();
        if (thrown != null)
            thrown();
    }

    public void AuthAimingAnimationEnded()
    {
        SetAiming(true, false);
    }

    public void AuthBowStringReady()
    {
        SetAiming(true, false);
    }

    public void AuthShootRecoilAnimationComplete()
    {
        SetAiming(Data.CanShoot, true);
    }

    public void ShootProjectileAnimationComplete()
    {
        if (HasAuthority)
            SetAiming(false, false);
    }

    public void AuthDisaimingAnimationComplete()
    {
        SetAiming(false, false);
    }

    private void SetAiming(bool canShoot, bool canShootTwice)
    {
        Data.CanShoot = canShoot;
        Data.CanShootTwice = canShootTwice;
        SetDirty();
    }

    public void AuthItemEquipped(float hitAnimation, float runAnimation)
    {
        AuthSetFloat("HitAnimation", hitAnimation);
        AuthSetFloat("RunAnimation", runAnimation);
    }

    public void AuthSetDeath(bool value)
    {
        SetState("Death", value, MoveBlocker.Death, AttackBlocker.Death);
    }

    public void AuthSetNearDeath(bool value)
    {
        SetState("NearDeath", value, MoveBlocker.NearDeath, AttackBlocker.NearDeath);
    }

    public void AuthSetInBuilding(bool value)
    {
        SetState("InBuilding", value, MoveBlocker.InBuilding, AttackBlocker.InBuilding);
    }

    /// <summary>
    /// The caller plays the bed's animation with the MedicalBed and MedicalBedOver triggers.
    /// </summary>
    public void AuthSetInMedicalBed(bool value)
    {
        SetBlocked(value, MoveBlocker.MedicalBed, AttackBlocker.MedicalBed);
    }

    /// <summary>
    /// The caller plays the animation with the BuildAction and Cancel triggers.
    /// </summary>
    public void AuthSetTinkering(bool value)
    {
        SetBlocked(value, MoveBlocker.Tinkering, AttackBlocker.Tinkering);
    }

    public void AuthSetInventoryMode(bool value)
    {
        SetState("InventoryMode", value, MoveBlocker.InventoryMode, AttackBlocker.InventoryOperations);
    }

    private void SetState(string animatorBool, bool value, MoveBlocker moveBlocker, AttackBlocker attackBlocker)
    {
        if (!HasAuthority)
            return;

        AuthSetBool(animatorBool, value);
        SetBlocked(value, moveBlocker, attackBlocker);
    }

    private void SetBlocked(bool value, MoveBlocker moveBlocker, AttackBlocker attackBlocker)
    {
        if (!HasAuthority)
            return;

        AuthSetCanMove(moveBlocker, !value);
        AuthSetCanAttack(attackBlocker, !value);
    }

    public void AuthCancel()
    {
        AuthSetTrigger("Cancel");
    }

    public void AuthBuildAction()
    {
        AuthSetTrigger("BuildAction");
    }

    public void AuthTakeAction()
    {
        AuthSetTrigger("Take");
    }

    public void AuthSetEating()
    {
        AuthSetTrigger("Eat");
    }

    public void AuthDie()
    {
        AuthSetTrigger("Die");
        SetStanding(false);
    }

    /// <summary>
    /// Lies down; the animation's end stands the player up again (TrySetStanding).
    /// </summary>
    public void AuthSetLie()
    {
        AuthSetTrigger("Lie");
        SetStanding(false);
    }

    public void TrySetLying()
    {
        SetStanding(false);
    }

    public void TrySetStanding()
    {
        SetStanding(true);
    }

    private void SetStanding(bool standing)
    {
        if (!HasAuthority)
            return;

        Data.Standing = standing;
        SetDirty("Standing");
    }

    public void ResetFallVelocity()
    {
        Data.FallVelocity = 0f;
    }

    /// <summary>
    /// Puts the player on the ground below it, if there is ground within reach.
    /// </summary>
    public void AuthTrySnapToGround()
    {
        RaycastHit hit;
        if (HasAuthority && Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 100f))
            transform.position = hit.point;
    }

    /// <summary>
    /// Fires the flare gun: the player stands still and can't attack while it lasts; its flare rises
    /// from above the player.
    /// </summary>
    public IEnumerator SetFlareGunning(Item flareGun)
    {
        AuthSetTrigger("FlareGun");
        Locator.ObjectCreator.RequestCreateWithPosition("FlareGunBullet", transform.position + Vector3.up * 2f, Quaternion.identity, flare =>
        {
            var body = flare.GetComponent<Rigidbody>();
            body.isKinematic = false;
            body.velocity = Vector3.up * 20f;
        });
        AuthSetCanMove(MoveBlocker.Attack, false);
        AuthSetCanAttack(AttackBlocker.Attack, false);
        yield return new WaitForSeconds(m_FlareGunTime);
        AuthSetCanMove(MoveBlocker.Attack, true);
        AuthSetCanAttack(AttackBlocker.Attack, true);
    }

    public void AuthEndingTwoEnter()
    {
        AuthSetTrigger("EndingTwoEnter");
    }

    public void AuthEndingTwoEye()
    {
        AuthSetTrigger("EndingTwoEye");
    }

    public void AuthEndingTwoExit()
    {
        AuthSetTrigger("EndingTwoExit");
    }

    public void AuthEndingFour()
    {
        AuthSetTrigger("EndingFour");
        AuthSetCanMove(MoveBlocker.Ending, false);
        AuthSetCanAttack(AttackBlocker.Ending, false);
    }
}
