/*
 * Chooses the pickup hint for a tutorial-step target, one unit above it, from its SkillID. "Build"
 * gives the shelter text, "Map" gives the map text, and any other value gives the "Debug:Empty"
 * key. Every result is upper-cased.
 */
using UnityEngine;
using BrandNewUI;

public class ChestWithTentsHintCreator : UIHintCreator<CompleteTutorialStep>
{
	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => Vector3.up;

	protected override string HintText
	{
		get
		{
			string skillID = base.Target.SkillID;
			if (!(skillID == "Build"))
			{
				if (skillID == "Map")
				{
					return "Interface:PickupMap".T().ToUpper();
				}
				return "Debug:Empty".T().ToUpper();
			}
			return "Interface:PickupShelter".T().ToUpper();
		}
	}
}
