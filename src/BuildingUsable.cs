/*
 * When the base use succeeds, sends an OpenBuildingRollbackCmd naming this building and the user;
 * use with an item is always refused.
 */
using Transport;
using UnityEngine;

[RequireComponent(typeof(Building))]
public class BuildingUsable : UsableCmd
{
	public override bool Use(Player sender)
	{
		bool flag = base.Use(sender);
		if (flag)
		{
			this.SendRollbackCommand(new PlayerBuildings.OpenBuildingRollbackCmd
			{
				BuildingUID = UID,
				Receiver = sender.UID
			});
		}
		return flag;
	}

	public override bool CanBeUsedWithItemBy(Player sender, Item item)
	{
		return false;
	}
}
