/*
 * Networked state behind SteamAchievements: two int totals, sixteen ushort counters and twelve
 * bool flags. Each field is given to the NetDataAuto base through a wrapper that pairs a setter
 * delegate, a getter delegate and the field's name. The constructor builds the wrapper list once,
 * and GetWrappers returns that same list each time. SteamAchievements changes these fields on its
 * authority and calls SetDirty after each change.
 */
using System.Collections.Generic;
using NetObjects;

public sealed class SteamAchievementsData : NetDataAuto
{
	/// <summary>
	/// One wrapper per field; this list is the only one GetWrappers hands to the base class.
	/// </summary>
	private readonly List<NetDataAuto.IWrapper> m_Wrappers;

	/// <summary>
	/// Wood and stone are int rather than ushort, so their updates go straight through the int
	/// overload and are never clamped to the ushort range.
	/// </summary>
	public int TotalStone;

	public int TotalWood;

	/// <summary>
	/// Stored as ushort: SteamAchievements widens each one to int for an update and clamps the
	/// result to 0 through 65535.
	/// </summary>
	public ushort RabbitsKilledWithTrap;

	public ushort ZombiesKilled;

	public ushort WolfLeadersKilled;

	public ushort WolfMutantsKilled;

	public ushort BearMutantsKilled;

	public ushort SkillLearned;

	public ushort AnimalsKilled;

	public ushort TotalMeatCooked;

	/// <summary>
	/// Holds the highest day reported; SteamAchievements applies only values larger than the
	/// current one.
	/// </summary>
	public ushort DayCount;

	public ushort TotalRessurections;

	public ushort TotalTilesOpened;

	public ushort TotalSeedPlanted;

	public ushort TotalHubRooms;

	public ushort HumanMeatEaten;

	public ushort ActiveDestinations;

	public ushort WolfsKilled;

	/// <summary>
	/// One-off flags, set by the bool overload of AuthUpdateAndUnlock when it receives a value of
	/// at least 1.
	/// </summary>
	public bool Gun;

	public bool LauraPositive;

	public bool RepairedCritical;

	public bool TheWalk;

	public bool TakePhoto;

	public bool Diamond;

	public bool Doctor;

	public bool Vapor3;

	public bool Ending1;

	public bool Ending2;

	public bool Ending3;

	public bool Ending4;

	/// <summary>
	/// Fixed tag that identifies this data kind as NetDataType.SteamAchievements.
	/// </summary>
	public override NetDataType DataType
	{
		get
		{
			return NetDataType.SteamAchievements;
		}
	}

	protected override List<NetDataAuto.IWrapper> GetWrappers()
	{
		return m_Wrappers;
	}

	/// <summary>
	/// Each getter and setter closes over this instance, so reading or writing through a wrapper
	/// touches the public field directly. A new field is exposed to the base class only if a
	/// wrapper of the matching type (Int, Ushort or Bool) is added here under its name.
	/// </summary>
	public SteamAchievementsData()
	{
		m_Wrappers = new List<NetDataAuto.IWrapper>
		{
			new NetDataAuto.IntWrapper(delegate(int i)
			{
				TotalStone = i;
			}, () => TotalStone, "TotalStone"),
			new NetDataAuto.IntWrapper(delegate(int i)
			{
				TotalWood = i;
			}, () => TotalWood, "TotalWood"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				RabbitsKilledWithTrap = i;
			}, () => RabbitsKilledWithTrap, "RabbitsKilledWithTrap"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				ZombiesKilled = i;
			}, () => ZombiesKilled, "ZombiesKilled"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				WolfLeadersKilled = i;
			}, () => WolfLeadersKilled, "WolfLeadersKilled"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				WolfMutantsKilled = i;
			}, () => WolfMutantsKilled, "WolfMutantsKilled"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				BearMutantsKilled = i;
			}, () => BearMutantsKilled, "BearMutantsKilled"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				SkillLearned = i;
			}, () => SkillLearned, "SkillLearned"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				AnimalsKilled = i;
			}, () => AnimalsKilled, "AnimalsKilled"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				TotalMeatCooked = i;
			}, () => TotalMeatCooked, "TotalMeatCooked"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				DayCount = i;
			}, () => DayCount, "DayCount"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				TotalRessurections = i;
			}, () => TotalRessurections, "TotalRessurections"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				TotalTilesOpened = i;
			}, () => TotalTilesOpened, "TotalTilesOpened"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				TotalSeedPlanted = i;
			}, () => TotalSeedPlanted, "TotalSeedPlanted"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				TotalHubRooms = i;
			}, () => TotalHubRooms, "TotalHubRooms"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				HumanMeatEaten = i;
			}, () => HumanMeatEaten, "HumanMeatEaten"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				ActiveDestinations = i;
			}, () => ActiveDestinations, "ActiveDestinations"),
			new NetDataAuto.UshortWrapper(delegate(ushort i)
			{
				WolfsKilled = i;
			}, () => WolfsKilled, "WolfsKilled"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Gun = b;
			}, () => Gun, "Gun"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				LauraPositive = b;
			}, () => LauraPositive, "LauraPositive"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				RepairedCritical = b;
			}, () => RepairedCritical, "RepairedCritical"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				TheWalk = b;
			}, () => TheWalk, "TheWalk"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				TakePhoto = b;
			}, () => TakePhoto, "TakePhoto"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Diamond = b;
			}, () => Diamond, "Diamond"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Doctor = b;
			}, () => Doctor, "Doctor"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Vapor3 = b;
			}, () => Vapor3, "Vapor3"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Ending1 = b;
			}, () => Ending1, "Ending1"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Ending2 = b;
			}, () => Ending2, "Ending2"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Ending3 = b;
			}, () => Ending3, "Ending3"),
			new NetDataAuto.BoolWrapper(delegate(bool b)
			{
				Ending4 = b;
			}, () => Ending4, "Ending4")
		};
	}
}
