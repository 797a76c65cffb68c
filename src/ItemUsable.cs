using System;
using Transport;
using UnityEngine;
using Object = System.Object;

[RequireComponent(typeof(IItemModel))]
public class ItemUsable : NetObjects.NetBehaviourWithoutData, IUsable
{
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
		Item item;
		if (m_Model.Id.Contains("BerriesFake"))
		{
			item = new Item("Berries", 1);
		}
		else if (m_Model.Id == "GeneratorMainQuest")
		{
			item = new Item("Generator", 1);
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("PickUpGeneratorMainQuest"));
		}
		else
		{
			item = m_Model.Item;
		}

		player.Pickup(UID, item);
		return true;
	}

	public bool UseWithItem(Player sender, Item item)
	{
		return false;
	}

	private void HandlePickupRequestCmd(PickupItemRequestCmd cmd)
	{
		// The item given is the model's own, as Use picks it; only the count comes from the request.
		var item = m_Model.Id.Contains("BerriesFake") ? new Item("Berries", 1)
			: m_Model.Id == "GeneratorMainQuest" ? new Item("Generator", 1) : m_Model.Item.CopyItem();
		item.Count = Mathf.Max(0, Mathf.Min(m_Model.Item.Count, cmd.Item.Count));
		m_Model.Item.Count -= item.Count;
		m_Model.AuthUpdateItem(m_Model.Item);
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

	public bool IsEnabled => this != null && enabled;
	public GameObject GameObject => this != null && gameObject != null ? gameObject : null;
}
