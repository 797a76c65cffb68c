/*
 * Movement and animation control for the hub mutant's blob throw. On the authority, AuthStartBlob
 * sends the skill RPC, blocks attacks and fires the Throw or Put trigger.
 * StartBlobAnimationRoutine turns the creature toward its target through two phases of about 0.8 s
 * each, holding a copy of the child blob model in between and playing sounds on the authority. It
 * clears AnimRunning at the end, and the hunting state reads that flag before starting another
 * blob.
 */
using System.Collections;
using UnityEngine;
using BrandNewUI;

public class HubMutantCreatureControl : CreatureControl
{
    public Transform Arm;
    public Transform Rib;
    private float Countdown;

    private HubMutantCreature HMcreature;

    public float animLength;

    private bool m_AnimIsRunning;
    public bool AnimRunning { get { return m_AnimIsRunning; } }

    private CameraShake _camShake;
    private GameObject blob;
    private float CameraShakeOff;
    private CameraShake camShake { get { if (_camShake == null) { _camShake = CameraMovement.instance.gameObject.GetComponent<CameraShake>(); } return _camShake; } }

    /// <summary>
    /// Caches the child blob model and the typed creature that the animation routine uses, then
    /// zeroes the inherited motion state.
    /// </summary>
    protected override void OnEnable()
    {
        blob = GetComponentInChildren<HubMutantBlobStaticScript>().gameObject;
        HMcreature = (HubMutantCreature)Creature;
        rotationVelocityX = 0;
        rotationVelocityY = 0;
        rotation = 0;
        velocity = Vector3.zero;
        acceleration = Vector3.zero;
        isSptint = false;
    }

    public void AuthStartBlob(bool canSeeTarget)
    {
        if (!HasAuthority) { return; }

       this.SendRpc(new Transport.CreatureSkillRpc()
        {
            CanSeeTarget = canSeeTarget
        });

        AuthSetCanAttack(AttackBlocker.Attack, false);   
        AuthSetTrigger(canSeeTarget ? "Throw" : "Put");
    }

    public void StartBlobAnimation(bool canSeeTarget)
    {
        StartCoroutine(StartBlobAnimationRoutine(canSeeTarget));
    }

    public IEnumerator StartBlobAnimationRoutine(bool canSeeTarget)
    {
        m_AnimIsRunning = true;
        Countdown = 0;
        // Runs until accumulated frame time passes 0.8 s, about 49 frames at 60 fps, turning to
        // face the target each frame if one exists.
        while (Countdown <= 0.8f)
        {
            IObjectModel target = HMcreature.Target;
            if (target != null)
            {
                this.transform.forward = target.Position - this.transform.position;
            }
            Countdown += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }


        GameObject clone = Instantiate(blob, Rib) as GameObject;

        if (HasAuthority)
        {
            Creature.Sound.CmdPlay(SoundType.BlobThrow, 10, false);
        }

        // The original child blob regrows from zero over six seconds while the clone sits on the
        // arm. SetParent with true keeps the clone's world position when it moves from the rib to
        // the arm.
        blob.GetComponent<HubMutantBlobStaticScript>().StartCoroutine(blob.GetComponent<HubMutantBlobStaticScript>().BlobGrowth());
        clone.transform.SetParent(Arm, true);
        Countdown = 0;
        while (Countdown <= 0.8f)
        {
            IObjectModel target = HMcreature.Target;
            if (target != null)
            {
                this.transform.forward = target.Position - this.transform.position;
            }

            Countdown += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        if (canSeeTarget)
        {
            if (HasAuthority)
            {
                Creature.Sound.CmdPlay(SoundType.BlobThrow1, 10, false);
            }

        }
        else
        {
            if (HasAuthority)
            {
                Creature.Sound.CmdPlay(SoundType.BlobThrow2, 10, false);
            }
        }

        Destroy(clone, 0);

        m_AnimIsRunning = false;

        yield return new WaitForEndOfFrame();
    }
}
