/*
 * Tracks living creatures on the "Enemy" layer within a vision radius of the owning player, on the
 * authority only. FixedUpdate rebuilds the list every UPDATE_RATE seconds with a sphere overlap. A
 * coroutine runs each frame, credits Hunt experience for creatures that have died, removes them,
 * and starts or stops battle music through CheckBattle.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class PlayerDetection : MonoBehaviour
{
    private const float DETECTION_MAX_RADIUS = 20f;
    private const float UPDATE_RATE = 0.1f;

    [Range(1f, DETECTION_MAX_RADIUS)] [SerializeField] private float m_VisionRadius = 10f;

    private List<Creature> m_CurrentVisibleCreatures = new List<Creature>();

    private float currentTimePassed;

    private bool isBattle;

    public IEnumerable<Creature> CurrentVisibleCreatures
    {
        get
        {
            return m_CurrentVisibleCreatures.Where(c =>
                c != null && c.gameObject.activeInHierarchy && !c.Dead && this.IsVisible(c));
        }
    }

    private int layerMask;

    private Player m_Player;

    private Player Player
    {
        get { return this.m_Player ?? (this.m_Player = this.GetComponentInParent<Player>()); }
    }

    private void Awake()
    {
        // The trigger collider's radius matches the overlap radius used in
        // CheckCurrentVisibleCreaturesViaSphere.
        this.GetComponent<SphereCollider>().radius = m_VisionRadius;
        this.layerMask = LayerMask.GetMask("Enemy");
    }

    private void OnEnable()
    {
        this.StartCoroutine(this.Updating());
    }

    /// <summary>
    /// After one UPDATE_RATE delay, non-authority players stop here. Otherwise the loop runs once
    /// per frame while the component is enabled. The index advances only when nothing was removed,
    /// so the entry that shifts into slot i is checked next.
    /// </summary>
    private IEnumerator Updating()
    {
        yield return new WaitForSeconds(UPDATE_RATE);
        if (!this.Player.HasAuthority)
            yield break;

        while (enabled)
        {
            for (int i = 0; i < m_CurrentVisibleCreatures.Count;)
            {
                if (m_CurrentVisibleCreatures[i].Dead)
                {
                    var exp = Player.Experience.Get(ExperienceType.Hunt);
                    exp.Value += m_CurrentVisibleCreatures[i].experience.value;
                }


                if (m_CurrentVisibleCreatures[i].Dead)
                {
                    m_CurrentVisibleCreatures.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            CheckBattle();
            yield return null;
        }
    }

    /// <summary>
    /// Music starts once, on the first creature found in battle. Wendigo gets the suspense track.
    /// It stops only when no creatures are visible at all, not merely when none are fighting.
    /// </summary>
    private void CheckBattle()
    {
        foreach (var creature in m_CurrentVisibleCreatures)
        {
            if (creature.InBattle())
            {
                if (!isBattle)
                {
                    isBattle = true;
                    BackgroundSound.instance.PlayBattle(creature.id == "Wendigo" ? FightMusicType.WendigoSuspence : FightMusicType.Classic);
                }

                return;
            }
        }

        if (m_CurrentVisibleCreatures.Count == 0 && isBattle)
        {
            isBattle = false;
            BackgroundSound.instance.StopBattle();
        }
    }

    private bool IsVisible(Creature creature)
    {
        if (creature == null)
            return false;

        return (creature.Position - this.transform.position).sqrMagnitude <= m_VisionRadius * m_VisionRadius;
    }

    private void FixedUpdate()
    {
        CheckCreaturesPeriodicly();
    }

    /// <summary>
    /// A non-authority player disables this component. Subtracting UPDATE_RATE instead of resetting
    /// keeps the cadence. With a 0.02 s fixed step, the list is rebuilt about every fifth step.
    /// </summary>
    private void CheckCreaturesPeriodicly()
    {
        if (!this.Player.HasAuthority)
        {
            enabled = false;
            return;
        }

        this.currentTimePassed += Time.fixedDeltaTime;

        if (this.currentTimePassed >= UPDATE_RATE)
        {
            this.currentTimePassed -= UPDATE_RATE;
            this.CheckCurrentVisibleCreaturesViaSphere();
        }
    }

    private void CheckCurrentVisibleCreaturesViaSphere()
    {
        var hitColliders = Physics.OverlapSphere(this.transform.position, m_VisionRadius, this.layerMask);

        m_CurrentVisibleCreatures.Clear();
        foreach (var collider1 in hitColliders)
        {
            var creature = collider1.GetComponent<Creature>();
            this.AddCreature(creature);
        }

        CheckBattle();
    }

    /// <summary>
    /// A null creature, as GetComponent returns for a collider without Creature, fails IsVisible
    /// before Dead is read. Each creature added notifies MindSystem, which happens again on every
    /// rebuild.
    /// </summary>
    public void AddCreature(Creature creature)
    {
        if (IsVisible(creature) && !creature.Dead)
        {
            Player.MindSystem.Creature(creature.id);
            m_CurrentVisibleCreatures.Add(creature);
        }
    }
}
