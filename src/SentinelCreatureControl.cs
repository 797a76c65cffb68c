/*
 * Sentinel layer over CreatureControl that turns throw, summon, shock and death requests into
 * animator triggers, sounds and particles. It blocks attacks, and for shock and death also
 * movement, through the base class's blocker flags. AuthStartShock and AuthFinishShock are a pair:
 * the first blocks both flags, the second lifts both, and neither does anything without authority.
 * Dying also starts a coroutine that shrinks the body and then stops every child particle system.
 */
using UnityEngine;
using System.Collections;
using NetObjects;
public class SentinelCreatureControl : CreatureControl
{
    public GameObject Ghoul;
    public Transform RightArm;
    public Transform LefttArm;
    public ParticleSystem GroundSlam;
    public ParticleSystem Electricity;
    public ParticleSystem DeathParticle;
    public ParticleSystem Summon;
    Coroutine coroutineCameraShake;
    Coroutine coroutineChangeColor;
    private float Countdown;
    private float CameraShakeOff;
    private CameraShake _camShake;
    /// <summary>
    /// Looks up the CameraShake on the camera object on first use and caches it; the lookup runs
    /// again while the result stays null.
    /// </summary>
    private CameraShake camShake
    {
        get
        {
            if (_camShake == null)
            {
                _camShake = BrandNewUI.CameraMovement.instance.gameObject.GetComponent<CameraShake>();
            }
            return _camShake;
        }
    }



    /// <summary>
    /// Clears rotation, velocity, acceleration and sprint each time the object is enabled, so a
    /// reused object starts at rest.
    /// </summary>
    private void OnEnable()
    {
        rotationVelocityX = 0f;
        rotationVelocityY = 0f;
        rotation = 0f;
        velocity = Vector3.zero;
        acceleration = Vector3.zero;
        isSptint = false;
    }
    public override void AuthAttack()
    {
        base.AuthAttack();
        isSptint = true;
    }

    private void ArmParticle()
    {
        // An AttackVariant below 0.5 spawns the slam at the right arm; any other value spawns it
        // at the left arm.
        if (GetFloat("AttackVariant") < 0.5f)
        {
            var PS = Instantiate(GroundSlam, RightArm.position, GroundSlam.transform.rotation);
        }
        else
        {
            var PS = Instantiate(GroundSlam, LefttArm.position, GroundSlam.transform.rotation);
        }
        Creature.Sound.CmdPlay(SoundType.SentinelGroundShock);
    }

    public void SentinelBlob()
    {
        Creature.Sound.CmdPlay(SoundType.SentinelBlob);
        // The Attack blocker stays set after the trigger; in this class only AuthFinishShock lifts
        // it.
        AuthSetCanAttack(AttackBlocker.Attack, false);
        AuthSetTrigger("Throw");
    }

    public void SentinelSummon()
    {
        Creature.Sound.CmdPlay(SoundType.SentinelSummon);
        Summon.Play();
        AuthSetCanAttack(AttackBlocker.Attack, false);
        AuthSetTrigger("Summon");
    }


    public void AuthStartShock()
    {
        if (!HasAuthority)
            return;
        AuthSetCanAttack(AttackBlocker.Attack, false);
        AuthSetCanMove(MoveBlocker.Attack, false);
        AuthSetTrigger("Pain");
    }
    public void AuthFinishShock()
    {
        if (!HasAuthority)
            return;
        isSptint = true;
        AuthSetCanAttack(AttackBlocker.Attack, true);
        AuthSetCanMove(MoveBlocker.Attack, true);
    }

    public void AuthSentinelDie()
    {
        Creature.Sound.CmdPlay(SoundType.Die);
        StartCoroutine(ChangeToGhoul());
        DeathParticle.Play(true);
        isSptint = true;
        AuthSetCanAttack(AttackBlocker.Attack, false);
        AuthSetCanMove(MoveBlocker.Attack, false);
        AuthSetTrigger("Die");
    }

    private IEnumerator ChangeToGhoul() 
    {
        float count = 0f;
        // Scale falls by a fifth of deltaTime per frame, so shrinking to 0.4 of full size takes
        // about 3 seconds.
        while (count < 0.6f)
        {
            transform.localScale = new Vector3(1f - count, 1f - count, 1f - count);
            count += Time.deltaTime / 5f;
            yield return new WaitForEndOfFrame();
        }
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.Stop();
        }
        yield return new WaitForEndOfFrame();
    }
}
