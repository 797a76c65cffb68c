/*
 * Gives a terminal model its broken look when its dead state changes. On the dead-change event a
 * looping spark sound starts, adding the Sound component the first time; on revival the loop
 * stops. HandleDeadState plays or stops the bad-electronics particles and hides the extra objects
 * while dead. It also starts one flicker coroutine for each matching monitor material on both room
 * renderers, and keeps their handles so a revival stops them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerminalModel : ObjectModel
{
    [SerializeField]
    private ParticleSystem badElectornic;

    [SerializeField]
    private Renderer roomElectronic1;

    [SerializeField]
    private Renderer roomElectronic2;

    [SerializeField]
    private GameObject objects;

    /// <summary>
    /// Holds the flicker coroutines started on death, so HandleDeadState(false) can stop exactly
    /// those and then clear the list.
    /// </summary>
    private List<Coroutine> m_DeadCoroutines = new List<Coroutine>();

    private Sound m_SparkSound;

    protected override void HandleDeadChangeEvent(Transport.ObjModelDeadChange rpc)
    {
        base.HandleDeadChangeEvent(rpc);
        if (rpc.Dead)
        {
            if (m_SparkSound == null)
                m_SparkSound = gameObject.AddComponent<Sound>();
            m_SparkSound.CmdPlay("mini_spark", 25f, loop: true);
        }
        else if (m_SparkSound != null)
        {
            m_SparkSound.CmdStopLoop();
        }
    }

    protected override void HandleDeadState(bool dead)
    {
        base.HandleDeadState(dead);
        if (dead)
        {
            badElectornic.Play();
        }
        else
        {
            badElectornic.Stop();
        }
        objects.SetActive(!dead);
        if (dead)
        {
            for (int i = 0; i < roomElectronic1.materials.Length; i++)
            {
                // Renderer.materials returns per-renderer instances whose names end in "
                // (Instance)", which is why the match includes that suffix.
                if (roomElectronic1.materials[i].name == "Monitor3Emission (Instance)")
                {
                    m_DeadCoroutines.Add(StartCoroutine(ElectronicBroken(roomElectronic1.materials[i])));
                }
            }
            for (int j = 0; j < roomElectronic2.materials.Length; j++)
            {
                if (roomElectronic2.materials[j].name == "Monitor3Emission (Instance)")
                {
                    m_DeadCoroutines.Add(StartCoroutine(ElectronicBroken(roomElectronic2.materials[j])));
                }
            }
        }
        else
        {
            foreach (Coroutine deadCoroutine in m_DeadCoroutines)
            {
                StopCoroutine(deadCoroutine);
            }
            m_DeadCoroutines.Clear();
        }
    }

    private IEnumerator ElectronicBroken(Material material)
    {
        bool f = false;
        while (true)
        {
            if (f)
            {
                material.SetColor("_EmissionColor", Color.red);
            }
            else
            {
                material.SetColor("_EmissionColor", Color.black);
            }
            f = !f;
            // Each pass switches between red and black emission after a random 0–0.3 s wait, so
            // the monitors blink out of step with each other.
            yield return new WaitForSeconds(Random.Range(0f, 0.3f));
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
}
