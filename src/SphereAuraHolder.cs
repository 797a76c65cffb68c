/*
 * Adds one aura, with its effect id, range and target set in the inspector, when initial data is
 * created, and draws its range as a gizmo.
 */
using KeyValueStorage;
using UnityEngine;

public class SphereAuraHolder : AuraHolder
{
    [SerializeField] private string m_EffectId = "Warming";
    [SerializeField, Range(1, 10)] private float m_Range = 10;
    [SerializeField] private AuraTarget m_Target;

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        AuthAddAura(m_EffectId, m_Range, m_Target);
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, m_Range);
    }

    private void Reset()
    {
        var collider = GetComponent<SphereCollider>();
        if (collider == null)
        {
            return;
        }

        var scale = transform.localScale;

        // For example, radius 2 and scale (1, 3, 1) give a range of 6.
        var maxScale = collider.radius * Mathf.Max(scale.x, scale.y, scale.z);

        m_Range = maxScale;
    }
}
