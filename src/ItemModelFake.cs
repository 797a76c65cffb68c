/*
 * Holds one item for a scene object and re-raises that item's change events as its own; Init binds
 * the item once, and destruction unsubscribes.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class ItemModelFake : MonoBehaviour, IItemModelSimple
{
	public event Action<Item> Changed = a => { };
	public Item Item { get; private set; }
	public bool HasAuthority { get; private set; }
	[SerializeField] private float m_StrongAttackStaminaCost;
	public float StrongAttackStaminaCost => m_StrongAttackStaminaCost;
	public void Init(Item item, bool authority)
	{
		// Later Init calls are ignored, so the first item and authority value stay fixed.
		if (Item != null) { return; }
		HasAuthority = authority;
		Item = item;
		Item.Changed += OnItemChanged;
		Changed.Invoke(Item);
	}

	private void OnDestroy()
	{
		if (Item == null) { return; }
		Item.Changed -= OnItemChanged;
	}

	protected virtual void OnItemChanged(Item obj)
	{
		Changed.Invoke(Item);
	}

	public void AuthDecreaseHealth(float delta)
	{
		if (!HasAuthority) { return; }
		Item.health -= delta;
	}
}
