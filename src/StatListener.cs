/*
 * Base class for components that react to an actor's stat. Awake finds the parent Actor. Start
 * subscribes to the stat of Type and to its "Max" counterpart, then calls OnStatChanged once to
 * draw the first value. OnDestroy unsubscribes from both.
 */
using UnityEngine;

public abstract class StatListener : MonoBehaviour
{
    public StatType Type;
    [System.NonSerialized] public IActor Actor;
    protected Stat m_Stat;
    protected Stat m_StatMax;


    protected abstract void OnStatChanged(Stat stat);


    protected virtual void Awake()
    {
        Actor = GetComponentInParent<Actor>();
    }

    protected virtual void Start()
    {
        m_Stat = Actor.GetStat(Type);
        m_Stat.OnChange += OnStatChanged;
        // The max stat's name is Type's name with "Max" appended.
        m_StatMax = Actor.GetStat(Stat.Type(Type.ToString() + "Max"));
        m_StatMax.OnChange += OnMaxStatChanged;
        OnStatChanged(m_Stat);
    }

    private void OnDestroy()
    {
        m_Stat.OnChange -= OnStatChanged;
        m_StatMax.OnChange -= OnMaxStatChanged;
    }

    protected virtual void OnMaxStatChanged(Stat statMax)
    {
        OnStatChanged(m_Stat);
    }

    public virtual string GetString()
    {
        // Both values are rounded, so 12.6 and 100 give "13 / 100".
        return Mathf.Round(m_Stat.value) + " / " + Mathf.Round(m_StatMax.value);
    }
}
