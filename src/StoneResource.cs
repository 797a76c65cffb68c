/*
 * A stone resource whose look steps through its child mesh renderers as health falls. Health maps
 * to a state index that is kept in the networked data; only the renderer at that index is shown,
 * and the collider stays on for every state but 0. The authority recomputes the state at init and
 * on health changes, and a change of state also plays particles and a sound and throws a bonus.
 * Other peers apply the received state after deserializing.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;

public class StoneResource : BaseResource<StoneResourceData>
{
    private const int maxStone = 500;
    private List<MeshRenderer> m_AnimatorStates;

    /// <summary>
    /// Inactive children are included and the renderers are sorted by name, so name order decides
    /// which renderer belongs to which state.
    /// </summary>
    private List<MeshRenderer> AnimatorStates => m_AnimatorStates ?? (m_AnimatorStates = GetComponentsInChildren<MeshRenderer>(true).OrderBy(o => o.name).ToList());

    private ParticleSystem m_Particles;

    private ParticleSystem Particles => m_Particles != null ? m_Particles : (m_Particles = GetComponentInChildren<ParticleSystem>(true));

    private Collider m_Collider;
    private Collider Collider => m_Collider != null ? m_Collider : (m_Collider = GetComponent<Collider>());

    private byte StateFromHealth()
    {
        // Example with 5 renderers: health 300 gives 300/500*4 = 2.4, ceiled to 3, and health 1
        // gives 1, so only zero health reaches state 0.
        return (byte) Mathf.CeilToInt((float) Health.value / maxStone * (AnimatorStates.Count - 1));
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        UpdateState();
    }

    private void UpdateState()
    {
        Collider.enabled = Data.State != 0;

        for (var i = 0; i < AnimatorStates.Count; i++)
        {
            AnimatorStates[i].gameObject.SetActive(i == Data.State);
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        if (HasAuthority)
        {
            AuthUpdateState(StateFromHealth());
        }
    }

    protected override void HealtChanged(Stat health)
    {
        var newState = StateFromHealth();

        if (Data.State != newState && HasAuthority)
        {
            Debug.Log("Updating stone resource state");

            AuthUpdateState(newState);

            Particles.Play();

            Sound.CmdPlay(SoundType.Stones);

            AuthThrowBonus();
        }

        base.HealtChanged(health);
    }

    private void AuthUpdateState(byte newState)
    {
        Data.State = newState;
        SetDirty();
        UpdateState();
    }
}
