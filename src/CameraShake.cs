/*
 * Shakes the object's local rotation in two separate ways. Play and Enable start coroutines that
 * overwrite the quaternion's y and z components with a random offset each frame, endlessly or for
 * a set time, and Disable restores the rotation Enable saved. Shake instead runs one routine,
 * chosen by m_ShakeType, that saves the starting rotation, fades in over the first quarter of the
 * duration and out over the rest, then restores it. m_IsShakingNow and m_ShakingRoutine let a new
 * Shake cancel the one running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private bool m_AngularShaking = true;

    [NonSerialized] private float m_ShakePower;
    private Quaternion oldRotation;

    [Header("Sinusoidal shaking options")]
    [SerializeField] private float m_SinusShakeFrequency = 10f;

    [SerializeField] private ShakeType m_ShakeType;
    private Quaternion m_OldLocalRotation;
    private bool m_IsShakingNow = false;
    private Coroutine m_ShakingRoutine;

    void LinearShaking()
    {
        // insideUnitCircle has length at most 1, so each offset stays within power/100; power 5
        // gives offsets up to 0.05.
        Vector2 shake = UnityEngine.Random.insideUnitCircle/100*m_ShakePower;
        Quaternion local = transform.localRotation;
        local.y = shake.y;
        local.z = shake.x;
        transform.localRotation = local;
    }

    public void Play(float power)
    {
        m_ShakePower = power;
        StartCoroutine(LinearShakingLoop());
    }

    public void Stop()
    {
        // Stops every coroutine on this component, including those from Enable and Shake, without
        // restoring the rotation.
        StopAllCoroutines();
    }

    private IEnumerator LinearShakingLoop()
    {
        while (true)
        {
            LinearShaking();
            yield return new WaitForEndOfFrame();
        }
    }

    public void Enable(float power, float duration)
    {
        m_ShakePower = power;
        // Saved here so Disable can put the rotation back after the timed shake.
        oldRotation = transform.localRotation;
        StartCoroutine(LinearShaking(duration));
    }

    private IEnumerator LinearShaking(float duration)
    {

        float cooldown = 0;
        while (cooldown < duration)
        {
            LinearShaking();
            yield return new WaitForEndOfFrame();
            // Time is added after the wait, so any positive duration runs at least one frame.
            cooldown += Time.deltaTime;
        }
        yield return new WaitForEndOfFrame();
    }

    public void Disable()
    {
        transform.localRotation = oldRotation;
    }

    public void Shake( float strength, float duration )
    {
        // The routines exit at once while m_IsShakingNow is set, so the running one is stopped,
        // its saved rotation restored and the flag cleared before a new one starts.
        if ( m_IsShakingNow )
        {
            m_IsShakingNow = false;
            StopCoroutine( m_ShakingRoutine );
            transform.localRotation = m_OldLocalRotation;
        }

        // Any other shake type starts nothing.
        switch ( m_ShakeType )
        {
            case ShakeType.RandomPerFrame:
                m_ShakingRoutine = StartCoroutine( RandomShakingPerFrame( strength, duration ) );
                break;
            case ShakeType.Sinusoidal:
                m_ShakingRoutine = StartCoroutine( SinusoidalShaking( strength, duration ) );
                break;
        }
    }

    private IEnumerator RandomShakingPerFrame(float initAmplitude, float duration)
    {
        if ( m_IsShakingNow ) yield break;
        
        m_IsShakingNow = true;
        m_OldLocalRotation = transform.localRotation;

        float amplitude = 0;

        for (float localTime = 0; localTime < duration; localTime += Time.deltaTime )
        {
            FadingShaking( amplitude );

            yield return new WaitForEndOfFrame();
            // Amplitude climbs at initAmplitude over a quarter of the duration, then falls at
            // initAmplitude over three quarters, peaking near initAmplitude and ending near zero.
            // With duration 2 and strength 4 it rises at 8 per second for 0.5 s, then falls at
            // about 2.67 per second for 1.5 s.
            if ( localTime < ( duration * 1.0f / 4.0f ) )
            {
                amplitude += Time.deltaTime * initAmplitude / ( duration * 1.0f / 4.0f );
            }
            else
            {
                amplitude -= Time.deltaTime * initAmplitude / ( duration * 3.0f / 4.0f );
            }   
        }

        yield return new WaitForEndOfFrame();

        // Restores the rotation saved at start and clears the flag so a later Shake can run.
        transform.localRotation = m_OldLocalRotation;
        m_IsShakingNow = false;
    }

    private void FadingShaking( float amplitude )
    {
        // normalized gives a unit direction, so the offset size is exactly amplitude/100, unlike
        // LinearShaking's random length.
        Vector2 shake = UnityEngine.Random.insideUnitCircle.normalized / 100 * amplitude;

        Quaternion local = transform.localRotation;
        local.y = shake.y;
        local.z = shake.x;
        transform.localRotation = local;
    }

    private IEnumerator SinusoidalShaking(float initAmplitude, float duration)
    {
        if ( m_IsShakingNow ) yield break;

        m_IsShakingNow = true;
        m_OldLocalRotation = transform.localRotation;

        float amplitude = 0;
        // Radians per second for Math.Sin; a frequency of 10 gives about 62.83, ten full swings
        // each second.
        float angularFreq = 2.0f * Mathf.PI * m_SinusShakeFrequency;

        for (float localTime = 0; localTime < duration; localTime += Time.deltaTime)
        {
            Vector3 currentLocalRot = transform.localRotation.eulerAngles;
            // x and z get the same sine offset in degrees, added to the starting angles rather
            // than the current ones so offsets do not build up.
            currentLocalRot.x = m_OldLocalRotation.eulerAngles.x + amplitude * ( float )Math.Sin( angularFreq * localTime );
            currentLocalRot.z = m_OldLocalRotation.eulerAngles.z + amplitude * ( float )Math.Sin( angularFreq * localTime );
            transform.localRotation = Quaternion.Euler( currentLocalRot );
           
            yield return new WaitForEndOfFrame();
            if ( localTime < ( duration * 1.0f / 4.0f ) )
            {
                amplitude += Time.deltaTime * initAmplitude / ( duration * 1.0f / 4.0f );
            }
            else
            {
                amplitude -= Time.deltaTime * initAmplitude / ( duration * 3.0f / 4.0f );
            }
        }

        yield return new WaitForEndOfFrame();

        transform.localRotation = m_OldLocalRotation;
        m_IsShakingNow = false;
    }
}
