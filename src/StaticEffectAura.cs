/*
 * Sets up the inherited aura at Awake from an inspector-set effect id and target, plus Range.
 */
using UnityEngine;

public class StaticEffectAura : EffectAura
{
    [SerializeField] private string m_EffectId;
    [SerializeField]
    private AuraTarget m_Target;

    private void Awake()
    {
        Init(m_EffectId, m_Target, Range);
    }
}
