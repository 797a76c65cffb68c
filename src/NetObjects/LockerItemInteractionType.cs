/*
 * Locker item interactions: None, quest consume or check, equipment check, and drag-item variants.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum LockerItemInteractionType
	{
		None,
		QuestConsume,
		QuestCheck,
		EquipmentCheck,
		DragItemCheck,
		DragItemConsume,
		DragItemDecreaseDurability
	}
}
