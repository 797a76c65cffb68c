/*
 * Creature control that toggles the IsBurning flag and the burning particles, and raises
 * BurningStopped when burning ends.
 */
using System;
using UnityEngine;

public class WendigoCreatureControl : CreatureControl
{
    [SerializeField, Header("Wendigo")] 
    private ParticleSystem m_BurningParticles = null;

    public void AuthStartBurning()
    {
        AuthSetBool("IsBurning", true);
            
        m_BurningParticles.Play();
    }

    public void AuthStopBurning()
    {
        AuthSetBool("IsBurning", false);

        m_BurningParticles.Stop();

        BurningStopped();
    }

    /// <summary>
    /// The empty default handler lets AuthStopBurning raise the event with no subscribers.
    /// </summary>
    public event Action BurningStopped = () => { };
}
