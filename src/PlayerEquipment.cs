/*
 * A context-menu helper assigns ArmRight, PalmRight and PalmLeft from child transforms whose names
 * contain the configured strings. It checks those strings in that order, and a later matching
 * child overwrites an earlier one.
 */
using UnityEngine;

using System.Linq;

public class PlayerEquipment : Equipment
{
	[SerializeField]
	private string rightArm;
	[SerializeField]
	private string rightHand;
	[SerializeField]
	private string leftHand;

	[ContextMenu("SetEquipment")]
	private void SetEquipment()
	{
		foreach (var en in GetComponentsInChildren<Transform>())
		{
			if (en.name.Contains(rightArm))
				ArmRight = en;
			else if (en.name.Contains(rightHand))
                PalmRight = en;
			else if (en.name.Contains(leftHand))
                PalmLeft = en;
		}
	}
}
