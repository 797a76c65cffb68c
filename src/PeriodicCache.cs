/*
 * Caches a getter's result: the constructor fetches once, and GetValue fetches again only after at
 * least the period, in unscaled seconds, has passed since the last fetch.
 */
using System;
using UnityEngine;

internal class PeriodicCache<T>
{
    private readonly Func<T> m_Getter;
    private readonly float m_Period;

    private float m_LastGetTime;
    private T m_LastValue;

    public PeriodicCache(Func<T> getter, float period)
    {
        m_Getter = getter;
        m_Period = period;
        UpdateValue();
    }

    private void UpdateValue()
    {
        m_LastGetTime = Time.unscaledTime;
        m_LastValue = m_Getter();
    }

    public T GetValue()
    {
        if (Time.unscaledTime - m_LastGetTime >= m_Period)
        {
            UpdateValue();
        }
        return m_LastValue;
    }
}
