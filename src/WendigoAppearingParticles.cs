/*
 * Plays the particle system on the same object as soon as the object starts.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class WendigoAppearingParticles : MonoBehaviour
{
    private ParticleSystem ParticleSystem
    {
        get
        {
            // Looked up again on every access; RequireComponent keeps the component present.
            return GetComponent<ParticleSystem>();
        }
    }

    private void Start()
    {
        ParticleSystem.Play();
    }

    private IEnumerator DefferedDestroy()
    {
        yield return new WaitForSeconds(3f);

        Destroy(gameObject);
    }
}
