/*
 * Yeti control that plays the three skills: each sets an animator trigger, blocks attacks and
 * starts coroutines for its timed parts. The leap moves the body linearly to the target over 0.8
 * seconds, after a 0.2-second delay. The roar holds facing and adds delayed sounds and camera
 * shake. The power-up tints the first child renderer red and back. DontRotate and ChangeColor both
 * reset and advance the shared Countdown field.
 */
using NetObjects;
using UnityEngine;
using System.Collections;

public class YetiCreatureControl : CreatureControl
{

    Coroutine coroutineCameraShake;
    Coroutine coroutineChangeColor;
    private float Countdown;
    private float CameraShakeOff;
    private CameraShake _camShake;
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



    private void OnEnable()
    {
        rotationVelocityX = 0f;
        rotationVelocityY = 0f;
        rotation = 0f;
        velocity = Vector3.zero;
        acceleration = Vector3.zero;
        isSptint = false;
    }
    public void YetiJump(Vector3 target)
    {
        AuthSetTrigger("YetiJump");
        Creature.Sound.CmdPlay(SoundType.SentinelSummon, 20f);
        transform.forward = target - Creature.Position;
        rotationVelocityX = 0f;
        rotationVelocityY = 0f;
        rotation = 0f;
        AuthSetFloat("Rotation", rotation);
        AuthSetCanAttack(AttackBlocker.Attack, false);
        StartCoroutine(InstMoveTowards(target));
    }

    public void YetiRoar()
    {
        AuthSetTrigger("YetiRoar");
        rotationVelocityX = 0f;
        rotationVelocityY = 0f;
        rotation = 0f;
        AuthSetFloat("Rotation", rotation);
        AuthSetCanAttack(AttackBlocker.Attack, false);
        // Sounds and camera shake come 1 second after the trigger, while facing is held for 2.5
        // seconds.
        StartCoroutine(WaitForSeconds(1f));
        StartCoroutine(DontRotate(2.5f));
    }

    public void YetiPowerUp()
    {
        AuthSetTrigger("YetiPowerUp");
        Creature.Sound.CmdPlay(SoundType.MaryoPain, 20f);
        AuthSetCanAttack(AttackBlocker.Attack, false);
        // Stops a running tint first, so a repeated power-up restarts from white and only one
        // coroutine changes the color.
        if(coroutineChangeColor != null)
        {
            StopCoroutine(coroutineChangeColor);
        }
        coroutineChangeColor = StartCoroutine(ChangeColor());
        StartCoroutine(DontRotate(1.5f));
    }

    private IEnumerator ChangeColor()
    {
        Renderer yetiMaterial = GetComponentInChildren<Renderer>();
        Countdown = 0f;
        yetiMaterial.material.color = new Color(1f, 1f, 1f);
        // Steps green and blue down by 0.01 per frame until the color reaches (1, 0.5, 0.5), about
        // 50 frames. Unity's Color equality is approximate, so the float steps still match.
        while (yetiMaterial.material.color != new Color(1f, 0.5f, 0.5f))
        {
            AuthSetFloat("Rotation", rotation);
            yetiMaterial.material.color = new Color(1f, yetiMaterial.material.color.g - 0.01f, yetiMaterial.material.color.b - 0.01f);
            Countdown += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // Holds the red tint for 6 seconds, then fades back by the same steps.
        yield return new WaitForSeconds(6f);
        Countdown = 0f;
        while (yetiMaterial.material.color != new Color(1f, 1f, 1f))
        {
            yetiMaterial.material.color = new Color(1f, yetiMaterial.material.color.g + 0.01f, yetiMaterial.material.color.b + 0.01f);
            Countdown += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator DontRotate(float Seconds)
    {
        // Captures the facing once, then reapplies it every frame with rotation zeroed for the
        // given seconds.
        Vector3 forward = gameObject.transform.forward;
        Countdown = 0f;
        while (Countdown < Seconds)
        {
            rotationVelocityX = 0f;
            rotationVelocityY = 0f;
            rotation = 0f;
            gameObject.transform.forward = forward;
            Countdown += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
    }
    private IEnumerator WaitForSeconds(float time)
    {
        yield return new WaitForSeconds(time);
        Creature.Sound.CmdPlay(SoundType.MaryoRoar, 20f);
        Creature.Sound.CmdPlay(SoundType.SentinelGroundShock, 20f);
        // Shakes only when the camera is within 40 units; the leap uses the same distance check
        // with a shorter second argument.
        if (Vector3.Distance(transform.position, camShake.transform.position) < 40f)
        {
            camShake.Enable(1f, 4f);
        }
    }

    private IEnumerator InstMoveTowards(Vector3 target)
    {
        yield return new WaitForSeconds(0.2f);
        float elapsedTime = 0f;
        Vector3 startingPos = transform.position;
        // Linear path: after 0.4 of the 0.8 seconds the yeti is halfway, and it keeps turning
        // toward the target each frame.
        while (elapsedTime < 0.8f)
        {
            transform.forward = target - Creature.Position;
            rotationVelocityX = 0f;
            rotationVelocityY = 0f;
            rotation = 0f;
            AuthSetFloat("Rotation", rotation);
            transform.position = Vector3.Lerp(startingPos, target, elapsedTime / 0.8f);
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        if(Vector3.Distance(transform.position, camShake.transform.position) < 40f)
        {
            camShake.Enable(1f, 0.5f);
        }
        Creature.Sound.CmdPlay(SoundType.SentinelBlob, 20f);
        // Plays the first child particle system found, with its children, when the leap lands.
        GetComponentInChildren<ParticleSystem>().Play(true);
    }
}
