/*
 * A pooled effect object that moves itself to a place, plays its particle system, and starts the
 * Pushing coroutine for lifeTime. OnPush fires the stored completion callback, stops the
 * particles, and then passes control to the base pool logic.
 */
using System;
using UnityEngine;

public class VisualEffect : PoolObject
{
    private Action onDone;

    public float lifeTime = 1;

    [HideInInspector]
    [SerializeField]
    private ParticleSystem particle;

    public void Play(Vector3 position, Action onDone = null)
    {
        // Replaces any callback left from an earlier play of this pooled instance.
        this.onDone = onDone;
        transform.position = position;
        if (particle != null)
            particle.Play();
        StartCoroutine(Pushing(lifeTime));
    }

    public void ParticlePlayLocal(GameObject obj)
    {
        if (!particle)
        {
            particle = GetComponent<ParticleSystem>();
        }

        // Parents the effect to obj and places it one unit above obj's origin in obj's local
        // space.
        transform.parent = obj.transform;
        transform.localPosition = Vector3.up;
        particle.Play();
        StartCoroutine(Pushing(lifeTime));
    }

    public override void OnPush()
    {
        // The callback runs before the particles stop and before the base return logic.
        onDone?.Invoke();
        if (particle != null)
            particle.Stop();
        base.OnPush();
    }

    private void OnValidate()
    {
        // Caches the particle system in the editor so the hidden serialized field is filled before
        // play.
        particle = GetComponent<ParticleSystem>();
    }
}
