/*
 * Buildable contract exposing level, costs, area and owner, with checks for paying build and
 * upgrade costs and a Construction enumerator.
 */
using System;
using System.Collections;
using UnityEngine;

public interface IBuildable : IObjectModel, IStatHolder
{
	event Action Upgraded;

	Cost UpgradeCost { get; }

	byte Level { get; }

	string CustomName { get; }

	string Id { get; }

	CapsuleCollider Area { get; }

	bool AnimateBuild { get; }

	Cost[] Costs { get; }

	void PrepareView();

	bool CanPayBuildCost(Player visitor);

	/// <summary>
	/// Because of params, any number of inventories can be passed, including none.
	/// </summary>
	bool CanUpgradeBy(Player upgrader, params IInventory[] inventories);

	bool HasUpgrade { get; }

	KeyValueStorage.UID OwnerUID { get; }

	IEnumerator Construction();
}
