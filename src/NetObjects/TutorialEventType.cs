/*
 * Serializable tutorial events from Move (0) to Attacking (25). Values are positional, so
 * inserting a member renumbers every later one.
 */
using System;

namespace NetObjects
{
	[Serializable]
	public enum TutorialEventType
	{
		Move,
		RotateCamera,
		Consume,
		TakeShelter,
		BackAction,
		WindowClosed,
		ButtonClick,
		BuildAccept,
		BuildComplete,
		Packup,
		Craft,
		Sprint,
		EnterBuilding,
		ExitBuilding,
		SkillLearned,
		InventoryChanged,
		Eqiup,
		Roast,
		TakeMap,
		KoreshUmer,
		ThrowWeapon,
		AnimalEatsBait,
		TameAnimal,
		StrongAttack,
		Attacked,
		Attacking
	}
}
