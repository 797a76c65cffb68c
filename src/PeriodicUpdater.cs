/*
 * Rate-limits an action: each Update call runs it only if Period unscaled seconds have elapsed
 * since the last run, and the float.MinValue start makes the first call run it.
 */
using System;
using UnityEngine;

public class PeriodicUpdater
{
	public float Period { get; set; }

	private readonly Action m_Update;

	private float m_LastUpdateTime = float.MinValue;

	public PeriodicUpdater(Action update, float period)
	{
		if(update == null)
		{
			throw new ArgumentNullException("update");
		}
		if(period <= 0)
		{
			throw new ArgumentOutOfRangeException("period");
		}
		m_Update = update;
		Period = period;
	}

	public PeriodicUpdater(Action update)
		: this(update, 1.0f)
	{
	}

	public void Update()
	{
		var curTime = Time.unscaledTime;
		if(curTime - m_LastUpdateTime >= Period)
		{
			m_Update();
			m_LastUpdateTime = curTime;
		}
	}
}
