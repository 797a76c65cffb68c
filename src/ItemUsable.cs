/*
 * Lets a player pick up a networked world item. Use checks that the player is alive, standing,
 * within range and not blocked by a wall, plays a click, may raise a quest event, then passes this
 * object's UID and the item to give to the player's Pickup. The pickup request command registered
 * in OnInit takes up to the requested count from the model's stock, stores the new stock, replies
 * to the sender and deletes the object once the stock is gone.
 */
using System;
using Transport;
using UnityEngine;
using Object = System.Object;

[RequireComponent(typeof(IItemModel))]
public class ItemUsable : NetObjects.NetBehaviourWithoutData, IUsable
{
	/// <summary>
	/// Squared and compared with the squared offset, so no square root is needed; also the range
	/// given to the wall check.
	/// </summary>
	[SerializeField] private float usableDistance = 2f;
	public bool UseBlocked = false;
	private Vector3 transformOffset = new Vector3(0f, 0f, 0f);
	private Vector3 offsetPosition = new Vector3(0f, 30f, 0f);
	private IItemModel m_Model;

	protected void Awake()
	{
		m_Model = GetComponent<IItemModel>();
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		Identity.RegisterCommandHandler<PickupItemRequestCmd>(HandlePickupRequestCmd);
	}

	public virtual bool CanBeUsedBy(Player sender)
	{
		return !sender.Dead
			&& sender.Control.Standing && !UseBlocked
			&& (sender.transform.position - transform.position).sqrMagnitude <= usableDistance * usableDistance
			&& !HitTheWall.Check(sender.transform, this, usableDistance);
	}

	public virtual bool CanBeUsedWithItemBy(Player sender, Item item)
	{
		return false;
	}

	public virtual bool Use(Player player)
	{
		if (!CanBeUsedBy(player))
		{
			return false;
		}

		BackgroundSound.instance.PlaySound("MouseClick");
		if (m_Model.Id == "GeneratorMainQuest")
		{
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("PickUpGeneratorMainQuest"));
		}

		player.Pickup(UID, PickedItem());
		return true;
	}

	/// <summary>
	/// The item that picking this model up gives: berries from the fake bush, the generator for the
	/// main quest's model, else the model's own item.
	/// </summary>
	private Item PickedItem()
	{
		if (m_Model.Id.Contains("BerriesFake"))
		{
			return new Item("Berries", 1);
		}
		if (m_Model.Id == "GeneratorMainQuest")
		{
			return new Item("Generator", 1);
		}
		return m_Model.Item;
	}

	public bool UseWithItem(Player sender, Item item)
	{
		return false;
	}

	private void HandlePickupRequestCmd(PickupItemRequestCmd cmd)
	{
		// The item given is the one Use picks, not the request's; only the count comes from the request.
		var item = PickedItem().CopyItem();
		// Clamps the request to the stock: stock 5 and request 8 gives 5, and request -2 gives 0,
		// so the stock never rises.
		item.Count = Mathf.Max(0, Mathf.Min(m_Model.Item.Count, cmd.Item.Count));
		m_Model.Item.Count -= item.Count;
		m_Model.AuthUpdateItem(m_Model.Item);
		// The item is sent as null when nothing was taken, and the model stays visible only while
		// stock remains.
		SendCommand(new PickupItemResponseCmd
		{
			Receiver = (uint)cmd.Sender,
			ItemModelVisible = m_Model.Item.Count > 0,
			Item = item.Count > 0 ? item : null,
			ItemModelUID = UID
		});
		if (m_Model.Item.Count <= 0)
		{
			Locator.ObjectCreator.RequestDelete(UID);
		}
	}

	/// <summary>
	/// The null check uses Unity's overload, so a destroyed component counts as null.
	/// </summary>
	public bool IsEnabled => this != null && enabled;
	public GameObject GameObject => this != null && gameObject != null ? gameObject : null;
}
