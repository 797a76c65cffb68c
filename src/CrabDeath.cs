/*
 * Creature that kills itself after a random delay if it is not already dead, with only the
 * authority calling AuthDie. Its dead state plays a child particle effect, hides the skinned mesh
 * and turns the box collider on, and being alive reverses all three.
 */
using System.Collections;
using UnityEngine;

public class CrabDeath : Creature
{
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        StartCoroutine(KillCrab());
        Animator gnurp = GetComponent<Animator>();
        if(gnurp != null)
        {
            gnurp.SetTrigger("Awake");
        }
    }
    private IEnumerator KillCrab()
    {
        // The int overload of Random.Range excludes its maximum, so the wait is a whole number of
        // seconds from 30 to 39.
        yield return new WaitForSeconds(Random.Range(30,40));
        while (!Dead)
        {
            if (HasAuthority)
            {
                AuthDie();
            }
            yield break;
        }
    }

    protected override void HandleDeadState(bool dead)
    {
        base.HandleDeadState(dead);
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider != null)
            collider.enabled = dead;

        ParticleSystem particles = GetComponentInChildren<ParticleSystem>();
        if (dead)
            particles.Play();
        else
            particles.Stop();

        GetComponentInChildren<SkinnedMeshRenderer>().enabled = !dead;
    }
}
