/*
 * Item model contract built on IItemModelSimplest and INetBahaviour, exposing identity, transform,
 * icon, health, type, tags and components, with pickup, update and throw-hit calls.
 */
using System.Collections.Generic;
using NetObjects;
using UnityEngine;

public interface IItemModel : INetBahaviour, IItemModelSimplest
{
	KeyValueStorage.UID UID { get; }

	string Id { get; }

	KeyValueStorage.UID Sender { get; }

	Vector3 Position { get; }

	Quaternion Rotation { get; }

	/// <summary>
	/// A second identifier, typed uint, kept apart from the UID above.
	/// </summary>
	uint Uid { get; }

	Sprite Icon { get; }

	bool FireUse { get; }

	int DropCount { get; }

	float HealthMax { get; }

	float Health { get; }

	ItemType Type { get; }

	List<ItemTag> Tags { get; }

	void Pickup();

	void AuthUpdateItem(Item item);

	int GetMaxAmount(Player visitor);

	GameObject gameObject { get; }

	IReadOnlyList<IItemComponentWrapper> ItemComponents { get; }

	Vector3 HintOffset { get; }

	/// <summary>
	/// When value is omitted it is 1f.
	/// </summary>
	void AuthThrowHit(float value = 1f);
}
