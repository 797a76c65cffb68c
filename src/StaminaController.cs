/*
 * Tracks a player's stamina and a charged strong attack each frame. Update runs three steps in a
 * fixed order: sprint spending decides whether recovery may run this frame, the strong attack
 * state machine starts, charges or finishes a charge, and recovery adds stamina last. Input
 * arrives through the public Wants flags. Results leave through events for the bar UI and through
 * the attack callbacks. OnChanged, hooked to the stamina stat, clamps the value and blocks stamina
 * use once it hits zero, until it refills completely.
 */
using System;
using UnityEngine;

public class StaminaController
{
    private readonly Transform _playerTransorm;
    private readonly Func<bool> _playerCanSprint;
    private readonly Func<ItemModelFake> _currentWeaponModel;
    private readonly Stat _stamina;
    private readonly Stat _sprintStamina;
    private readonly Stat _maxStamina;
    private readonly Stat _recoveryStamina;
    private readonly Stat _staminaCharge;

    //Actions
    public event Action<Color> FlashAllocateBarStarted = a => { };
    public event Action<Color> FlashMainBarStarted = a => { };
    public event Action<float> AllocateBarProgressChanged = a => { };
    public event Action<float> MainBarProgressChanged = a => { };
    public event Action FlashAllocateBarStopped = () => { };
    public event Action FlashMainBarStopped = () => { };

    /// <summary>
    /// These are plain delegate fields rather than events, so any holder may replace or invoke
    /// them.
    /// </summary>
    public Action OnStartChargeStrongAttack = () => { };
    public Action<StrongAttackResult> OnFinishStrongAttack = a => { };

    //Values
    private bool m_StaminaUseBlocked = false;
    private bool m_CanRecovery = false;

    public bool WantsToSprint;
    public bool WantsToChargeStrongAttack;
    public bool WantsToThrowWeapon;
    private bool m_IsInStrongAttack;
    private float m_CurrentStrongAttackCharge;
    public bool InStrongAttackCharge
    {
        get { return m_IsInStrongAttack; }
        private set
        {
            if (m_IsInStrongAttack == value)
                return;
            m_IsInStrongAttack = value;
            // Any change of the charging flag, on or off, resets the accumulated charge to zero.
            m_CurrentStrongAttackCharge = 0;
        }
    }


    private const float STRONG_ATTACK_STAMINA_DEFAULT_COST = 40;
    private const float STRONG_ATTACK_CHARGE_DEFAULT_SPEED = 60;
    private const float STRONG_ATTACK_COOL_DOWN_TIME = 1;
    private float StrongAttackStaminaCost
    {
        get
        {
            if(_currentWeaponModel() == null)
                return STRONG_ATTACK_STAMINA_DEFAULT_COST;
            var result =  _currentWeaponModel().StrongAttackStaminaCost;
            // A missing weapon, or a cost of zero or less, falls back to 40.
            return result <= 0 ? STRONG_ATTACK_STAMINA_DEFAULT_COST : result;
        }
    }
    private float StrongAttackChargeSpeed
    {
        get { return _staminaCharge == null ? STRONG_ATTACK_CHARGE_DEFAULT_SPEED : _staminaCharge.value; }
    }
    private bool IsStrongAttackReady
    {
        // Exact comparison works because the charge is clamped to exactly the cost when it
        // overshoots.
        get { return m_CurrentStrongAttackCharge == StrongAttackStaminaCost; }
    }

    private bool HasStaminaToStartStrongAttack
    {
        get { return _stamina.value >= StrongAttackStaminaCost; }
    }

    public bool InSprint
    {
        get { return WantsToSprint && CanSprint; }
    }

    public bool AllowsRegularAttack
    {
        get { return !InStrongAttackCharge && StrongAttackCooledDown; }
    }

    private bool CanSprint
    {
        get { return _playerCanSprint() && !m_StaminaUseBlocked; }
    }

    private bool CanStartStrongAttack
    {
        get
        {
            return !InStrongAttackCharge
                   && HasStaminaToStartStrongAttack
                   && !InSprint
                   && !m_StaminaUseBlocked
                   && StrongAttackCooledDown;
        }
    }
    private float m_NextStrongAttackTime;
    private bool StrongAttackCooledDown
    {
        // The test is strictly later than the stored time. After a failed attack, that time is the
        // moment of failure, so the cooldown ends on the next frame with a larger time.
        get { return Time.time > m_NextStrongAttackTime; }
    } 


    public StaminaController(Transform playerTransform,
        Func<bool> playerCanSprint,
        Func<ItemModelFake> currentWeaponModel,
        Stat stamina,
        Stat recoveryStamina,
        Stat staminaCharge,
        Stat sprintStamina,
        Stat maxStamina)
    {
        if (playerTransform == null)
            throw new ArgumentException("Player transfrom is null in StaminaConrtoller constructor");
        if (playerCanSprint == null)
            throw new ArgumentException("playerCanSprint delegate is null in StaminaConrtoller constructor");
        if (currentWeaponModel == null)
            throw new ArgumentException("currentWeaponModel delegate is null in StaminaConrtoller constructor");
        if (stamina == null)
            throw new ArgumentException("Stamina is null in StaminaConrtoller constructor");
        if (recoveryStamina == null)
            throw new ArgumentException("SprintStamina is null in StaminaConrtoller constructor");
        if (staminaCharge == null)
            throw new ArgumentException("Stamina Charge is null in StaminaConrtoller constructor");
        if (sprintStamina == null)
            throw new ArgumentException("RecoveryStamina is null in StaminaConrtoller constructor");
        if (maxStamina == null)
            throw new ArgumentException("MaxStamina is null in StaminaConrtoller constructor");

        _playerTransorm = playerTransform;
        _playerCanSprint = playerCanSprint;
        _currentWeaponModel = currentWeaponModel;

        _stamina = stamina;
        _recoveryStamina = recoveryStamina;
        _staminaCharge = staminaCharge;
        _sprintStamina = sprintStamina;
        _maxStamina = maxStamina;

        _stamina.OnChange += OnChanged;
    }

    public void Update(float deltaTime)
    {
        // Order matters: SpendToSprint sets m_CanRecovery, which Recovery reads in the same frame.
        SpendToSprint(deltaTime);
        UpdateStrongAttack(deltaTime);
        Recovery(deltaTime);
    }

    private void UpdateStrongAttack(float deltaTime)
    {
        if (InStrongAttackCharge)
        {
            // Sprinting during a charge cancels it as a failure, so no stamina is spent.
            if (InSprint)
            {
                FinishStrongAttack(StrongAttackResult.Failure);
            }
            else if (!WantsToChargeStrongAttack)
            {
                // Releasing the charge input finishes the attack: a full charge hits as melee, and
                // anything less fails.
                FinishStrongAttack(IsStrongAttackReady ? StrongAttackResult.SuccessMelee : StrongAttackResult.Failure);
            }
            else if (WantsToThrowWeapon && IsStrongAttackReady)
            {
                FinishStrongAttack(IsStrongAttackReady ? StrongAttackResult.SuccessThrow : StrongAttackResult.Failure);
                return;
            }
        }
        else if (WantsToChargeStrongAttack && CanStartStrongAttack)
        {
            StartChargeStrongAttack();
        }

        if (InStrongAttackCharge)
        {
            // E.g. with a charge speed of 60, a cost of 40 and 0.5 s frames: 0 + 30 = 30, then 60
            // is clamped to 40 and the white flash starts.
            m_CurrentStrongAttackCharge += deltaTime * StrongAttackChargeSpeed;
            if (m_CurrentStrongAttackCharge > StrongAttackStaminaCost)
            {
                m_CurrentStrongAttackCharge = StrongAttackStaminaCost;
                FlashAllocateBarStarted(ColorSystem.WhiteColor);
            }
            // The charge is shown as a fraction of maximum stamina, not of the attack cost.
            AllocateBarProgressChanged(m_CurrentStrongAttackCharge / _maxStamina.value);
        }
    }

    private void StartChargeStrongAttack()
    {
        InStrongAttackCharge = true;
        OnStartChargeStrongAttack();
    }

    private void FinishStrongAttack(StrongAttackResult attackResult)
    {
        // A failure only resets the cooldown to now; a success also spends the cost and adds one
        // second.
        m_NextStrongAttackTime = Time.time;
        if (attackResult != StrongAttackResult.Failure)
        {
            _stamina.value -= StrongAttackStaminaCost;
            m_NextStrongAttackTime += 1.0f;
        }
        FlashAllocateBarStopped();
        MainBarProgressChanged(_stamina.value / _maxStamina.value);
        OnFinishStrongAttack(attackResult);
        // Cleared last, which also zeroes the charge, so the callbacks above still see the
        // charging state.
        InStrongAttackCharge = false;
    }

    private void SpendToSprint(float deltaTime)
    {
        if (InSprint)
        {
            // The sprint drain is per second: 0.1 s at 20 per second takes 2.
            _stamina.value -= deltaTime * _sprintStamina.value;
            m_CanRecovery = false;
        }
        else
        {
            m_CanRecovery = true;
        }
    }

    private void Recovery(float deltaTime)
    {
        // No recovery while charging, during the cooldown after an attack, or on a frame spent
        // sprinting.
        if (InStrongAttackCharge || !StrongAttackCooledDown || !m_CanRecovery)
        {
            return;
        }
        if (_stamina.value == _maxStamina.value)
        {
            return;
        }

        _stamina.value += deltaTime * _recoveryStamina.value;
    }

    private void OnChanged(Stat stamina)
    {
        // Clamps the value into the range 0 to max stamina.
        if (stamina.value >= _maxStamina.value)
        {
            stamina.value = _maxStamina.value;
        }
        if (stamina.value < 0)
        {
            stamina.value = 0;
        }
        MainBarProgressChanged(_stamina.value / _maxStamina.value);
        // Use is blocked at exactly zero and released only at exactly max. E.g. after draining to
        // 0, recovering to 90 of 100 keeps sprint blocked.
        if (stamina.value == 0 && !m_StaminaUseBlocked)
        {
            m_StaminaUseBlocked = true;
            FlashMainBarStarted(ColorSystem.RedColor);
        }

        if (stamina.value == _maxStamina.value && m_StaminaUseBlocked)
        {
            m_StaminaUseBlocked = false;
            FlashMainBarStopped();
        }
    }
}
