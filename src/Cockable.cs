/*
 * Lets an item object be cooked over the network. The command replaces the item with its burned
 * result from BurningSystem, keeping its count, position, rotation and velocity.
 */
using System;
using Transport;
using UnityEngine;
using NetObjects;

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
		IItemModel itemModel = GetComponent<IItemModel>();
		// Items without a burned entry are left untouched.
		if (itemModel == null || itemModel.Id == null || !BurningSystem.instance.burneds.ContainsKey(itemModel.Id))
		{
			return;
		}
		Rigidbody rigidbody = GetComponent<Rigidbody>();
		string resultId = BurningSystem.instance.burneds[itemModel.Id].resultId;
		ItemModel<ItemModelData>.Throw(base.Locator.ObjectCreator, new Item(resultId, (int)itemModel.Item.Count), base.transform.position, base.transform.rotation, KeyValueStorage.UID.Invalid, false, (!(rigidbody != null)) ? Vector3.zero : rigidbody.velocity);
		// The result is thrown before the original is removed.
		Identity.Remove();
	}
}
