/*
 * Plays a looping ambient clip, looked up by id through AudioSystem, on the AudioSource of the
 * same object, with an optional fade-in. StopSound either stops the clip at once or fades it out
 * and then destroys the whole object. With accumulation, a countdown of accumulationTime seconds
 * runs and then starts a 1.5-second fade-out. Both fades share curVolume, so each fade first calls
 * StopAllCoroutines to keep a fade-in and a fade-out from fighting over it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ambient : MonoBehaviour
{
    private AudioSource audioSource;

    private string soundID;

    private float curVolume;

    /// <summary>
    /// Seconds left before the accumulation fade-out starts. The countdown decrements this field
    /// itself, so a later accumulation run continues from whatever is left.
    /// </summary>
    private int accumulationTime = 5;

    private void Start()
    {
    }

    public int AccumulationTime { set { accumulationTime = value; } }

    public void PlaySound(string soundID, bool withAppearing, float time, bool withAccumulation)
    {
        this.soundID = soundID;
        // The AudioSource is fetched on first play and set to loop only then.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            audioSource.loop = true;
        }

        audioSource.clip = AudioSystem.GetInstance().Clip(soundID);
        audioSource.PlayWithLog();
        if (withAppearing)
        {
            curVolume = 0;

            audioSource.volume = curVolume;
            StopAllCoroutines();
            StartCoroutine(AppearAudio(time));
        }

        if (withAccumulation)
        {
            // This is started after the fade-in's StopAllCoroutines, so the fade-in does not
            // cancel it. A StopSound fade does cancel it.
            StartCoroutine("AccumulationCounting");
        }
    }

    public void StopSound(bool withDamping, float time, float withVolume = 1)
    {
        if (withDamping == false)
        {
            audioSource.Stop();
            return;
        }

        // withVolume is the fade's starting level. The rate is fixed at 1/time per second, so
        // starting at 0.5 with time 2 reaches silence in about 1 second.
        curVolume = withVolume;
        StopAllCoroutines();
        StartCoroutine(FadeAudio(time));
    }

    IEnumerator FadeAudio(float time)
    {
        while (curVolume > 0)
        {
            // With time = 2 and 60 fps, each frame removes about 0.0083, so a fade from 1 takes
            // about 2 seconds.
            curVolume -= (Time.deltaTime * (1 / time));
            audioSource.volume = Mathf.Clamp01(curVolume);
            yield return new WaitForEndOfFrame();
        }

        audioSource.Stop();
        // This destroys the whole GameObject, not just this component.
        Destroy(gameObject);
    }

    IEnumerator AppearAudio(float time)
    {
        while (curVolume < 1)
        {
            curVolume += (Time.deltaTime * (1 / time));
            audioSource.volume = Mathf.Clamp01(curVolume);
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator AccumulationCounting()
    {
        while (accumulationTime > 0)
        {
            // Ticks once per second, so the default of 5 starts the fade about 5 seconds after
            // PlaySound.
            accumulationTime--;
            yield return new WaitForSeconds(1);
        }
        StopSound(true, 1.5f);
    }
}
