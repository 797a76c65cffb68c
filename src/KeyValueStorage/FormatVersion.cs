using System;

namespace KeyValueStorage
{
	/// <summary>
	/// Backed by a byte, with versions listed in ascending order, so later formats have larger
	/// values. Unknown is 0.
	/// </summary>
	[Serializable]
	public enum FormatVersion : byte
	{
		Unknown,
		v0_10,
		v0_10_156,
		v0_10_158,
		v0_10_159,
		v0_10_165,
		v0_10_171,
		v0_10_173,
		v0_10_188,
		v0_11_1b,
		v0_11_4,
		v0_11_10,
		v0_12,
		v0_12_10,

		// Other names for the current format v0_12_10 (13, the save format KVSSaveInfo writes):
		// every writer stamps its data v0_12_10 and always writes the fields these names gate,
		// so each must equal it; a larger value would read current data in the older layout.
		Actual = v0_12_10,
		LastVersion = v0_12_10,
		HometestVersion = v0_12_10,
		v0_13 = v0_12_10,
		v0_13_0 = v0_12_10,
		V14 = v0_12_10,
		V21 = v0_12_10,
		DaysSurvived = v0_12_10,
		FullTimeSpan = v0_12_10,
		ConditionToEffectBehaviour = v0_12_10,
		AddedPlayerTinkeringController = v0_12_10,
		playerBuildingFreeZone = v0_12_10
	}
}
