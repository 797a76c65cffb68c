using System;
using Transport;
using UnityEngine;
using NetObjects;

/// <summary>
/// Lets an object be cooked by explosions: it is replaced with its burned result item.
/// </summary>
public class Cockable : NetBehaviourWithoutData, ICookable
{
	public void CmdCook()
	{
		this.SendCommand<ObjectCookCmd>(new ObjectCookCmd());
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		Identity.RegisterCommandHandler<ObjectCookCmd>(CookCommandHandler);
	}

	private void CookCommandHandler(ObjectCookCmd cmd)
	{
		IItemModel component = GetComponent<IItemModel>();
		// Objects without a BurningSystem recipe are left untouched.
		if (component == null || component.Id == null || !BurningSystem.instance.burneds.ContainsKey(component.Id))
		{
			return;
		}
		Rigidbody component2 = GetComponent<Rigidbody>();
		string resultId = BurningSystem.instance.burneds[component.Id].resultId;
		// The result keeps the stack count, position, rotation and current velocity of the
		// original.
		ItemModel<ItemModelData>.Throw(base.Locator.ObjectCreator, new Item(resultId, (int)component.Item.Count), base.transform.position, base.transform.rotation, KeyValueStorage.UID.Invalid, false, (!(component2 != null)) ? Vector3.zero : component2.velocity);
		Identity.Remove();
	}
}
