/*
 * Holds a bag's loot in its networked data and empties it on command. Configured drop ids seed the
 * list at init, and added items arrive through a command. Dropping either throws one random item
 * or releases all items one by one, and then the bag disappears. Every change is followed by
 * SetDirty so the data is sent again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;

public class Bag : ItemModel<BagData>
{
	[Header("Bag Loot Settings")]
	[SerializeField]
	private List<string> m_dropList;

	private Rigidbody m_Rigidbody;

	private static readonly WaitForSeconds m_WaitDrop = new WaitForSeconds(0.2f);

	private Rigidbody Rigidbody
	{
		get
		{
			if (m_Rigidbody == null)
			{
				m_Rigidbody = GetComponent<Rigidbody>();
			}
			return m_Rigidbody;
		}
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		// The handlers are registered here, so the Cmd methods only take effect once init has run.
		Identity.RegisterCommandHandler<BagAddDropCmd>(AddDropHandler);
		Identity.RegisterCommandHandler<BagDropLootCmd>(DropLootHandler);
		if (m_dropList != null)
		{
			foreach (string drop in m_dropList)
			{
				// Each configured id becomes one item with count 1.
				Item item = new Item(drop, 1);
				Data.ItemList.Add(item);
				SetDirty();
			}
		}
	}

	public void CmdDropLoot(bool isResidues)
	{
		this.SendCommand<BagDropLootCmd>(new BagDropLootCmd
		{
			IsResidues = isResidues
		});
	}

	private void DropLootHandler(BagDropLootCmd cmd)
	{
		// An empty bag neither drops anything nor disappears.
		if (Data.ItemList.Count <= 0)
		{
			return;
		}
		if (cmd.IsResidues)
		{
			StartCoroutine(Dropping(Data.ItemList, base.transform.position + Vector3.up * 3f));
		}
		else
		{
			// Random.Range with ints excludes the upper bound, so for 3 items the index is 0, 1 or
			// 2.
			ItemModel<ItemModelData>.ThrowLoot(base.Locator.ObjectCreator, Data.ItemList[UnityEngine.Random.Range(0, Data.ItemList.Count)], base.transform.position + Vector3.up, UID);
			Dissapear();
		}
		SetDirty();
	}

	private IEnumerator Dropping(List<Item> items, Vector3 dropPosition)
	{
		while (items.Count > 0)
		{
			if (items[items.Count - 1] == null || items[items.Count - 1] == null)
			{
				items.RemoveAt(items.Count - 1);
				continue;
			}
			ExplosiveItemComponent component;
			// An explosive whose timer has already run out is removed without being thrown.
			if (!items[items.Count - 1].TryGetComponent<ExplosiveItemComponent>(out component) || !component.ShouldExplodeNow)
			{
				ItemModel<ItemModelData>.ThrowLoot(base.Locator.ObjectCreator, items[items.Count - 1], dropPosition, UID);
			}
			items.RemoveAt(items.Count - 1);
			// Items leave from the end of the list, one every 0.2 seconds.
			yield return m_WaitDrop;
		}
		Dissapear();
		SetDirty();
	}

	public void CmdAddDrop(List<Item> items)
	{
		this.SendCommand<BagAddDropCmd>(new BagAddDropCmd
		{
			Items = items
		});
	}

	private void AddDropHandler(BagAddDropCmd msg)
	{
		Data.ItemList.AddRange(msg.Items.Where((Item i) => i != null));
		SetDirty();
	}

	public void Dissapear()
	{
		StartCoroutine(Disappearing(3f));
	}

	public override void OnUpdate()
	{
		// Once the body comes to rest, making it kinematic freezes it in place.
		if (Rigidbody.IsSleeping() && !Rigidbody.isKinematic)
		{
			m_Rigidbody.isKinematic = true;
		}
	}
}
