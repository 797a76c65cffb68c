/*
 * A pooled one-shot player. Play positions and configures the AudioSource, the clip starts one
 * frame later, and Pushing is then started with the clip's length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class OverlaySound : PoolObject
{
    AudioSource source;


    void Awake()
    {
        source = GetComponent<AudioSource>();
    }


    public void Play(AudioClip clip, Vector3 position, float distance = 10, float spatialBlend = 1, bool isRandomPitch = true)
    {
        transform.position = position;
        source.maxDistance = distance;
        source.pitch = (isRandomPitch ? Sound.RandomPitch() : 1);
        source.spatialBlend = spatialBlend;
        source.gameObject.SetActive(true);
        StartCoroutine(PlaySoundNextFrame(clip));
    }

    IEnumerator PlaySoundNextFrame(AudioClip clip)
    {
        // Waits one frame after the object is activated before playing.
        yield return null;
        source.PlayOneShotWithLog(clip);
        StartCoroutine(Pushing(clip.length));
    }


}
