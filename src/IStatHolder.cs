/*
 * Stat holder contract with stat lookup by type, designer stats, and initial data creation
 * reported by StatsCreated.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IStatHolder
{
	Stat GetStat(StatType statType);

	GameObject gameObject { get; }

	bool StatsCreated { get; }

	void CreateInitialData();

	IEnumerable<Stat> DesignersStats { get; }
}
