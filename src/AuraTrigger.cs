using UnityEngine;

public class AuraTrigger : AttackTrigger {
    EffectAura aura;

    protected override void Start()
    {
        aura = GetComponent<EffectAura>();
        base.Start();
    }

    public override void Active(bool active, bool strong = false)
    {
        // The collider goes on first: the aura, enabled, affects what is in it at once, before the
        // first target's trigger switches it off again.
        base.Active(active, strong);
        aura.enabled = active;
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // The first valid hit switches the aura and collider off, so one activation affects one
        // target.
        if (!m_IsActive)
            return;
        var obj = other.GetComponentInParent<IObjectModel>();
        // Skips non-models, already hit receivers, the owner and dead objects.
        if (obj == null || m_Receivers.Contains(obj) || obj == Owner || obj.Dead)
            return;
        
        m_IsActive = false;
        Collider.enabled = false;
        aura.enabled = false;
    }
}
