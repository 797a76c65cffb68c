/*
 * Base for a networked character controller. Components are fetched on first use and cached.
 * Moving or attacking is allowed only while every blocker entry in Data is true. Each Auth mutator
 * checks authority before writing Data or animator state. Attack and stun set a trigger and add
 * blockers, and their end methods clear them. Animator bools and floats are set on the local
 * Animator, while triggers go through NetAnimatorBehaviour. AuthMove and AuthRotate are empty
 * hooks for subclasses.
 */
using System.Linq;
using NetObjects;
using UnityEngine;

public class Control<T> : NetBehaviour<T>, IControl where T : ControlData, new()
{
    private NetAnimatorBehaviour m_NetAnimator;
    private IObjectModel m_ActorModel;
    private CharacterController m_Controller;

    private NetAnimatorBehaviour NetAnimator
    {
        get { return m_NetAnimator = m_NetAnimator ?? GetComponent<NetAnimatorBehaviour>(); }
    }
    private Animator Animator
    {
        get { return NetAnimator.Animator; }
    }

	protected IObjectModel Actor
    {
        get { return m_ActorModel = m_ActorModel ?? GetComponent<IObjectModel>(); }
    }
	protected Stat SpeedStat { get { return Actor.GetStat(StatType.Speed); } }

    protected CharacterController Controller
    {
        get { return m_Controller = m_Controller ?? GetComponent<CharacterController>(); }
    }

    public bool IsGrounded { get { return Controller.isGrounded; } }

    /// <summary>
    /// An empty dictionary allows movement; entries set back to true remain but no longer block.
    /// </summary>
    public bool CanMove { get { return !Data.CanMove.ContainsValue(false); } }

    public bool CanAttack { get { return !Data.CanAttack.ContainsValue(false); } }

    public Bounds ControllerBounds { get { return Controller.bounds; } }

    public virtual bool IsSprint { get { return false; } }

    public override string DebugInfo
    {
        get
        {
            // Lists every blocker with its value, so it shows which reason is still holding
            // movement or attack.
            return base.DebugInfo
                   + "\nCan attack: " + CanAttack
                   + "\nAttack blockers:\n" + string.Join("", Data.CanAttack.Select(kvp => "\n  " + kvp.Key + " : " + kvp.Value).ToArray())
                   + "\nCan move: " + CanMove
                   + "\nMove blockers:" + string.Join("", Data.CanMove.Select(kvp => "\n  " + kvp.Key + " : " + kvp.Value).ToArray())
                   + "\nMove vector: " + Data.MoveVector;
        }
    }

    public bool IsRotationBlocked { get { return Data.BlockRotation; } }
    /// <summary>
    /// Unlike the other Auth setters, this one returns without logging when there is no authority.
    /// </summary>
    public virtual void AuthSetBlockRotation(bool value)
    {
        if(!HasAuthority)
            return;

        Data.BlockRotation = value;
        SetDirty("Set block rotation");
    }

    /// <summary>
    /// Blockers are kept per reason, so they are independent. With both Attack and Stun false,
    /// ending the attack sets Attack to true, but CanAttack stays false until AuthStunOver.
    /// </summary>
    public void AuthSetCanAttack(AttackBlocker key, bool value)
    {
        if(!HasAuthority)
        {
            Debug.LogError("Can't set attack without authority!");
            return;
        }

        Data.CanAttack[key] = value;
        SetDirty();
    }

    public void AuthSetCanMove(MoveBlocker key, bool value)
    {
        if(!HasAuthority)
        {
            Debug.LogError("Can't set move without authority!");
            return;
        }

        Data.CanMove[key] = value;
        SetDirty();
    }

    /// <summary>
    /// Used only by AuthSetBool and AuthSetFloat for their authority errors.
    /// </summary>
    private SimpleDebugLogLimiter m_AuthorityErrorLimiter = new SimpleDebugLogLimiter();

    public virtual void AuthRotate(float angle, float moveAngle)
    {}

    /// <summary>
    /// The base implementation moves nothing and returns 0.
    /// </summary>
    public virtual float AuthMove(Vector3 direction, float intensity)
    {
        return 0f;
    }

    public virtual void AuthAttack()
    {
        if(!HasAuthority)
        {
            Debug.LogError("Can'end attack without authority!");
            return;
        }

        // The trigger is set before the blockers; both need authority.
        AuthSetTrigger("Attack");

        AuthSetCanMove(MoveBlocker.Attack, false);
        AuthSetCanAttack(AttackBlocker.Attack, false);
    }

    /// <summary>
    /// The Try wrappers skip quietly without authority, so they can be called from any peer without
    /// logging an error.
    /// </summary>
    public void TryEndAttackState()
    {
        if (HasAuthority)
            AuthEndAttackState();
    }

    protected virtual void AuthEndAttackState()
    {
        if(!HasAuthority)
        {
            Debug.LogError("Can't end attack state without authority!");
            return;
        }

        AuthSetCanMove(MoveBlocker.Attack, true);
        AuthSetCanAttack(AttackBlocker.Attack, true);
    }

    public void AuthStun()
    {
        if(!HasAuthority)
        {
            Debug.LogError("Can't stun without authority!");
            return;
        }

        AuthSetTrigger("Stun");

        AuthSetCanMove(MoveBlocker.Stun, false);
        AuthSetCanAttack(AttackBlocker.Stun, false);
    }

    public void AuthStunOver()
    {
        if(!HasAuthority)
        {
            Debug.LogError("Can't end stun without authority!");
            return;
        }

        AuthSetCanMove(MoveBlocker.Stun, true);
        AuthSetCanAttack(AttackBlocker.Stun, true);
    }

    /// <summary>
    /// Controller is checked through Unity's object truth test because the component may be absent.
    /// </summary>
    public virtual void SetActive(bool active)
    {
        enabled = active;
        Animator.enabled = active;

        if (Controller)
            Controller.enabled = active;
    }

    protected AnimatorStateInfo GetStateInfo()
    {
        // Reads only animator layer 0.
        return Animator.GetCurrentAnimatorStateInfo(0);
    }

    protected float GetFloat(string param)
    {
        return Animator.GetFloat(param);
    }

    protected bool GetBool(string param)
    {
        return Animator.GetBool(param);
    }

    protected void AuthSetBool(string param, bool value)
    {
        if(!HasAuthority)
        {
            m_AuthorityErrorLimiter.LogError("Can't set bool without authority, param " + param + " UID " + UID, gameObject);
            return;
        }

        // Skips the write when the value is unchanged.
        if(Animator.GetBool(param) == value)
            return;

        Animator.SetBool(param, value);
    }

    public void TrySetFloat(string param, float value)
    {
        if (HasAuthority)
            AuthSetFloat(param, value);
    }

    protected void AuthSetFloat(string param, float value)
    {
        if(!HasAuthority)
        {
            m_AuthorityErrorLimiter.LogError("Can't set float without authority, param " + param + " UID " + UID, gameObject);
            return;
        }

        // Unlike AuthSetBool, this writes even when the value is unchanged.
        Animator.SetFloat(param, value);
    }

    public void AuthSetTrigger(string trigger)
    {
        if (!HasAuthority)
            return;

        // Triggers go through NetAnimatorBehaviour instead of straight to the Animator.
        NetAnimator.SetTrigger(trigger);
    }

    public void AuthResetTrigger(string trigger)
    {
        if (!HasAuthority)
            return;
        
        NetAnimator.ResetTrigger(trigger);
    }
}
