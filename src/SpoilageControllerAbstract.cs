/*
 * Drives temperature and freshness changes for spoilable items over game time. Subclasses supply
 * the PeriodicUpdater that calls AuthUpdateItemsStats or AuthUpdateItemStats every UPDATE_PERIOD,
 * and they decide how a fully spoiled item becomes rot. Each update measures elapsed time from the
 * networked LastUpdateTime, stores the new time and marks data dirty. It then moves item
 * temperature toward the environment and lowers freshness by the item's spoilage rate.
 */
using UnityEngine;
using System.Collections.Generic;
using NetObjects;

public abstract class SpoilageControllerAbstract : NetBehaviour<SpoilageControllerData>
{
	protected const float UPDATE_PERIOD = 2f;
	protected const string ROT_ITEM_ID = "Rot";

	[SerializeField] private ItemEnviromentType m_InitialEnviromentType;

	private SpoilageInfoStorage m_SpoilageInfo;
	private Dictionary<ItemEnviromentType, float> m_EnviromentTemperatures;
	private Dictionary<string, float> m_SpoilageRates;
	private PeriodicUpdater m_PeriodicUpdater;
	private List<string> m_AuraEffects = new List<string>();

	private float LastUpdateTime
	{
		get { return Data.LastUpdateTime; }
	}
	private ItemEnviromentType EnviromentType
	{
		get { return m_InitialEnviromentType; }
	}
	private PeriodicUpdater PeriodicUpdater
	{
		// Created on first access from the subclass and then reused.
		get { if (m_PeriodicUpdater != null) return m_PeriodicUpdater; return m_PeriodicUpdater = GetSpecificSpoilageUpdater(); }
	}

	public override void CreateInitialData()
	{
		base.CreateInitialData();

		Data.LastUpdateTime = Locator.DayNightControl.Time;
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);

		m_SpoilageInfo = Locator.SpoilageInfoStorage;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (HasAuthority && PeriodicUpdater != null)
		{
			PeriodicUpdater.Update();
		}
	}

	protected abstract PeriodicUpdater GetSpecificSpoilageUpdater();	
	protected abstract void AuthTurnItemToRot(Item item);

	protected void AuthUpdateItemsStats(IEnumerable<Item> items)
	{
		if (!HasAuthority || !Initialized) return;

		// The elapsed time is taken once and shared by all items, and LastUpdateTime advances even
		// when no item is spoilable.
		var timeDelta = Locator.DayNightControl.Time - Data.LastUpdateTime;
		Data.LastUpdateTime = Locator.DayNightControl.Time;
		SetDirty("Items spoilage updated");

		// The items are copied first because turning an item to rot may change the source
		// collection during iteration.
		foreach (var item in new List<Item>(items))
		{
			UpdateItemStats(item, timeDelta);
		}
	}

	protected void AuthUpdateItemStats(Item item)
	{
		if (!HasAuthority || !Initialized) return;
		if (item == null || !item.ContainsTag(ItemTag.Spoilable)) return;

		var timeDelta = Locator.DayNightControl.Time - Data.LastUpdateTime;
		Data.LastUpdateTime = Locator.DayNightControl.Time;
		SetDirty("Items spoilage updated");

		UpdateItemStats(item, timeDelta);
	}

	public bool HasAuraEffect(string effectId)
	{
		if (m_AuraEffects == null)
		{
			return false;
		}
		return m_AuraEffects.Contains(effectId);
	}

	public bool HasAtLeastOneOfAuraEffects(params string[] effectIds)
	{
		if (m_AuraEffects == null)
		{
			return false;
		}
		foreach (var effectId in effectIds)
		{
			if (m_AuraEffects.Contains(effectId))
			{
				return true;
			}
		}
		return false;

	}

	public void AddAuraEffect(string effectId)
	{
		if (m_AuraEffects != null && !HasAuraEffect(effectId))
		{
			m_AuraEffects.Add(effectId);
		}
	}

	public void RemoveAuraEffect(string effectId)
	{
		if (m_AuraEffects.Contains(effectId))
		{
			m_AuraEffects.Remove(effectId);
		}
	}

	private void UpdateItemStats(Item item, float timeDelta)
	{
		if (item == null || !item.ContainsTag(ItemTag.Spoilable)) return;

		float enviromentTemperature = GetEnviromentTemperature();

		float temperatureChange = m_SpoilageInfo.BaseHeatExchangeRate*timeDelta;
		if (item.Temperature > enviromentTemperature)
		{
			// Temperature moves toward the environment by BaseHeatExchangeRate per unit of time
			// without overshooting; for example, rate 1 and delta 2 take an item from 30 with
			// environment 29 to 29, not 28.
			item.Temperature = Mathf.Clamp(item.Temperature - temperatureChange, enviromentTemperature, 100f);
		}
		else 
			if (item.Temperature < enviromentTemperature)
		{
			item.Temperature = Mathf.Clamp(item.Temperature + temperatureChange, 0f, enviromentTemperature);
		}

		float spoilageRate;
		if (!Data.IsSpoilingSuspended && m_SpoilageInfo.SpoilageRates.TryGetValue(item.id, out spoilageRate))
		{
			// A spoilage rate is the number of day cycles for freshness to fall by 100; for
			// example, rate 2 with a day length of 600 gives 100/1200, so a delta of 2 removes
			// about 0.17.
			float decreasementRate = 100/(spoilageRate*Locator.DayNightControl.DayCycleLength);
			var prevFreshness = item.Freshness;
			item.DecreaseFreshness(timeDelta * decreasementRate);
			// Rot is triggered only on the update that crosses zero, so an item already at zero is
			// not converted again.
			if (prevFreshness > 0 && item.Freshness <= 0)
			{
				AuthTurnItemToRot(item);
			}
		}
	}

	private float GetEnviromentTemperature()
	{
		var enviromentTemperature = m_SpoilageInfo.EnviromentTemperatures[EnviromentType];
		// Any warming aura raises a non-isolated environment to the maximum temperature of 100.
		if (!m_SpoilageInfo.EnviromentIsolation[EnviromentType] &&
			HasAtLeastOneOfAuraEffects("Warming", "BunkerWarming", "WarmingHeater", "Summer"))
		{
			enviromentTemperature = 100.0f;
		}
		return enviromentTemperature;
	}
}
