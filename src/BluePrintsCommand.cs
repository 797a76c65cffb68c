/*
 * Console command that scans every prefab id in the "Items" group and gives the quest system a
 * quest item for each id containing "Blueprint".
 */
using UnityEngine;
using System;

public class BluePrintsCommand : ConsoleCommand
{
	public BluePrintsCommand(IConsole console) : base(console)
	{
	}

	public override string Description
	{
		get { return "blueprints - add all blueprints"; }
	}

	public override void Perform(string[] param)
	{
		var allItems = PrefabStorage.GetGroupIds("Items");
		foreach (var bp in allItems)
		{
			if (bp.Contains("Blueprint"))
			{
				console.Locator.QuestSystem.AddQuestItem(new Item(bp, 1));
			}
		}
	}
}
