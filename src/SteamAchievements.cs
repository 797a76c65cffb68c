/*
 * Keeps gameplay counters and flags in networked Data and unlocks Steam achievements when
 * thresholds are reached. Callers use UpdateCounter: the authority applies the update directly,
 * and other instances send an AchievCounterUpdatedCmd, whose handler is registered in OnInit and
 * applies it on the authority. AuthUpdateCounter maps an achievement type to its Data field, and
 * the AuthUpdateAndUnlock overloads change that field, compare it with each still-locked
 * achievement's Count and mark Data dirty. Once a second the authority also checks quest progress
 * for quest and ending achievements. Steam callbacks fill in each Achievement's Achieved, Name and
 * Description from the user's stored stats.
 */
using System.Linq;
using NetObjects;
using Steamworks;
using Transport;
using UnityEngine;

public class SteamAchievements : NetBehaviour<SteamAchievementsData>
{
	/// <summary>
	/// App ID of the running game; Steam callbacks carrying another game ID are ignored.
	/// </summary>
	private CGameID m_GameID;

	/// <summary>
	/// Time.time of the last quest scan, used to hold scans to one per second.
	/// </summary>
	private float m_LastUpdatedTime;

	/// <summary>
	/// Hold the Steam callback registrations made in CreateInitialData.
	/// </summary>
	protected Callback<UserStatsReceived_t> m_UserStatsReceived;

	protected Callback<UserStatsStored_t> m_UserStatsStored;

	protected Callback<UserAchievementStored_t> m_UserAchievementStored;

	/// <summary>
	/// The defaults add one to the counter. A non-authority instance never touches Data here; it
	/// forwards the values as a command, so all counting and unlocking happen on the authority.
	/// </summary>
	public void UpdateCounter(AchievementType achType, int counter = 1, AchievementUpdateType updType = AchievementUpdateType.Increase)
	{
		if (HasAuthority)
		{
			AuthUpdateCounter(achType, counter, updType);
			return;
		}
		AchievCounterUpdatedCmd cmd = new AchievCounterUpdatedCmd
		{
			AchievType = achType,
			UpdateType = updType,
			Counter = counter
		};
		SendCommand(cmd);
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		// Lets the authority apply counter updates that other instances send through
		// UpdateCounter.
		Identity.RegisterCommandHandler<AchievCounterUpdatedCmd>(OnAchievCounterUpdated);
	}

	public override void CreateInitialData()
	{
		base.CreateInitialData();
		// Without an initialized Steam client, no callbacks are created, no stats are requested
		// and m_GameID keeps its default value.
		if (SteamManager.Initialized)
		{
			// The callbacks are created before RequestCurrentStats so that its UserStatsReceived
			// result has a handler.
			m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
			m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
			SteamUserStats.RequestCurrentStats();
			m_GameID = new CGameID(SteamUtils.GetAppID());
			Subscribe(CustomMsgType.AchievCounterUpdatedCmd);
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (!HasAuthority)
		{
			return;
		}
		float time = Time.time;
		// m_LastUpdatedTime starts at 0, so the first scan runs once Time.time reaches 1, and
		// later scans run at least one second apart.
		if (time - 1f >= m_LastUpdatedTime)
		{
			AuthCheckQuestsComplited();
			m_LastUpdatedTime = time;
		}
	}

	/// <summary>
	/// Unlocks the quest and ending achievements whose conditions now hold. Entries already
	/// Achieved are skipped, and types not listed in the switch are ignored here.
	/// </summary>
	private void AuthCheckQuestsComplited()
	{
		QuestSystem questSystem = Locator.QuestSystem;
		if (questSystem == null)
		{
			Debug.LogError("SteamAchievements: QuestSystem is null!");
			return;
		}
		System.Collections.Generic.List<Achievement> achievements = AchievementData.Instance.GetAchievements();
		for (int i = 0; i < achievements.Count; i++)
		{
			// Skipping unlocked entries keeps repeated scans from calling Steam again for the same
			// achievement.
			if (achievements[i].Achieved)
			{
				continue;
			}
			switch (achievements[i].Type)
			{
			case AchievementType.MAINQUEST1:
				if (questSystem.IsTaskCompleted("IRIS816Flight", "UseGenerator"))
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			case AchievementType.MAINQUEST2:
				if (questSystem.IsTaskCompleted("IRIS816Flight", "ActivateTheHydraRadioStation"))
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			case AchievementType.QUESTHOMESWEETHOME:
				if (questSystem.IsQuestCompleted("S12HomeSweetHome"))
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			case AchievementType.QUESTTHEDOOR:
				if (questSystem.IsQuestCompleted("S11TheDoor"))
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			case AchievementType.QUESTTHECAR:
				if (questSystem.IsQuestCompleted("S14Car"))
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			// Requires all twelve listed side quests; the chain stops at the first incomplete one.
			case AchievementType.SIDEQUESTALL:
				if (questSystem.IsQuestCompleted("S1Prisoners") && questSystem.IsQuestCompleted("S3LostFuture") && questSystem.IsQuestCompleted("S4Laura") && questSystem.IsQuestCompleted("S5OOPOOT") && questSystem.IsQuestCompleted("S7Shadows") && questSystem.IsQuestCompleted("S8DarkMatter") && questSystem.IsQuestCompleted("S910YOW") && questSystem.IsQuestCompleted("S10Treasures") && questSystem.IsQuestCompleted("S11TheDoor") && questSystem.IsQuestCompleted("S12HomeSweetHome") && questSystem.IsQuestCompleted("S13LairOfBeast") && questSystem.IsQuestCompleted("S14Car"))
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			// Unlocks only when the ENDING1 to ENDING4 entries are all marked Achieved; it expects
			// the list to hold an entry of each of those types.
			case AchievementType.ENDINGALL:
				if (AchievementData.Instance.GetAchievements().FirstOrDefault((Achievement a) => a.Type == AchievementType.ENDING1).Achieved && AchievementData.Instance.GetAchievements().FirstOrDefault((Achievement a) => a.Type == AchievementType.ENDING2).Achieved && AchievementData.Instance.GetAchievements().FirstOrDefault((Achievement a) => a.Type == AchievementType.ENDING3).Achieved && AchievementData.Instance.GetAchievements().FirstOrDefault((Achievement a) => a.Type == AchievementType.ENDING4).Achieved)
				{
					AuthUnlockAchievement(achievements[i]);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Maps an achievement type to its Data field. Counter types use the numeric overloads with the
	/// given update mode. GUN through ENDING4 use the bool overload, which takes no update mode.
	/// Any type not listed is dropped.
	/// </summary>
	private void AuthUpdateCounter(AchievementType achType, int counter, AchievementUpdateType updType)
	{
		switch (achType)
		{
		case AchievementType.ZOMBIE:
			AuthUpdateAndUnlock(ref base.Data.ZombiesKilled, counter, achType, updType);
			break;
		case AchievementType.ANIMALSKILLED:
			AuthUpdateAndUnlock(ref base.Data.AnimalsKilled, counter, achType, updType);
			break;
		case AchievementType.RABBITTRAP:
			AuthUpdateAndUnlock(ref base.Data.RabbitsKilledWithTrap, counter, achType, updType);
			break;
		case AchievementType.RESTART:
			AuthUpdateAndUnlock(ref base.Data.TotalRessurections, counter, achType, updType);
			break;
		case AchievementType.HUB:
			AuthUpdateAndUnlock(ref base.Data.TotalHubRooms, counter, achType, updType);
			break;
		case AchievementType.WOOD:
			AuthUpdateAndUnlock(ref base.Data.TotalWood, counter, achType, updType);
			break;
		case AchievementType.STONE:
			AuthUpdateAndUnlock(ref base.Data.TotalStone, counter, achType, updType);
			break;
		case AchievementType.MEAT:
			AuthUpdateAndUnlock(ref base.Data.TotalMeatCooked, counter, achType, updType);
			break;
		case AchievementType.MUTANTBEAR:
			AuthUpdateAndUnlock(ref base.Data.BearMutantsKilled, counter, achType, updType);
			break;
		case AchievementType.MUTANTWOLF:
			AuthUpdateAndUnlock(ref base.Data.WolfMutantsKilled, counter, achType, updType);
			break;
		case AchievementType.WOLFLEADER:
			AuthUpdateAndUnlock(ref base.Data.WolfLeadersKilled, counter, achType, updType);
			break;
		case AchievementType.SKILL:
			AuthUpdateAndUnlock(ref base.Data.SkillLearned, counter, achType, updType);
			break;
		// Only a larger day number gets through. For example, with Replace and DayCount 5, a
		// counter of 7 sets it to 7 and a counter of 3 is ignored.
		case AchievementType.DAYS:
			if (counter > base.Data.DayCount)
			{
				AuthUpdateAndUnlock(ref base.Data.DayCount, counter, achType, updType);
			}
			break;
		case AchievementType.PLANTED:
			AuthUpdateAndUnlock(ref base.Data.TotalSeedPlanted, counter, achType, updType);
			break;
		case AchievementType.TILE:
			AuthUpdateAndUnlock(ref base.Data.TotalTilesOpened, counter, achType, updType);
			break;
		case AchievementType.WOLF:
			AuthUpdateAndUnlock(ref base.Data.WolfsKilled, counter, achType, updType);
			break;
		case AchievementType.TRANSIT:
			AuthUpdateAndUnlock(ref base.Data.ActiveDestinations, counter, achType, updType);
			break;
		case AchievementType.MEATHUMAN:
			AuthUpdateAndUnlock(ref base.Data.HumanMeatEaten, counter, achType, updType);
			break;
		case AchievementType.GUN:
			AuthUpdateAndUnlock(ref base.Data.Gun, counter, achType);
			break;
		case AchievementType.PHOTO:
			AuthUpdateAndUnlock(ref base.Data.TakePhoto, counter, achType);
			break;
		case AchievementType.LAURA:
			AuthUpdateAndUnlock(ref base.Data.LauraPositive, counter, achType);
			break;
		case AchievementType.MINT:
			AuthUpdateAndUnlock(ref base.Data.RepairedCritical, counter, achType);
			break;
		case AchievementType.THEWALK:
			AuthUpdateAndUnlock(ref base.Data.TheWalk, counter, achType);
			break;
		case AchievementType.DIAMOND:
			AuthUpdateAndUnlock(ref base.Data.Diamond, counter, achType);
			break;
		case AchievementType.DOCTOR:
			AuthUpdateAndUnlock(ref base.Data.Doctor, counter, achType);
			break;
		case AchievementType.VAPOR3:
			AuthUpdateAndUnlock(ref base.Data.Vapor3, counter, achType);
			break;
		case AchievementType.ENDING1:
			AuthUpdateAndUnlock(ref base.Data.Ending1, counter, achType);
			break;
		case AchievementType.ENDING2:
			AuthUpdateAndUnlock(ref base.Data.Ending2, counter, achType);
			break;
		case AchievementType.ENDING3:
			AuthUpdateAndUnlock(ref base.Data.Ending3, counter, achType);
			break;
		case AchievementType.ENDING4:
			AuthUpdateAndUnlock(ref base.Data.Ending4, counter, achType);
			break;
		}
	}

	/// <summary>
	/// Achieved becomes true only when SetAchievement and then StoreStats both return true;
	/// otherwise the entry stays locked and a later update or scan tries again.
	/// </summary>
	private void AuthUnlockAchievement(Achievement achievement)
	{
		if (HasAuthority && SteamManager.Initialized && SteamUserStats.SetAchievement(achievement.ID) && SteamUserStats.StoreStats())
		{
			achievement.Achieved = true;
		}
	}

	/// <summary>
	/// Widens the ushort field to int, runs the int overload, and narrows the result back with a
	/// checked cast. An out-of-range result is logged and clamped: 65530 + 10 = 65540 becomes
	/// 65535, and a negative result becomes 0.
	/// </summary>
	private void AuthUpdateAndUnlock(ref ushort localCounter, int remoteCounter, AchievementType achType, AchievementUpdateType updType)
	{
		int localCounter2 = localCounter;
		AuthUpdateAndUnlock(ref localCounter2, remoteCounter, achType, updType);
		try
		{
			localCounter = checked((ushort)localCounter2);
		}
		catch (System.OverflowException)
		{
			Debug.LogError("Achievement counter " + achType.ToString() + " out of bounds: " + localCounter2);
			if (localCounter2 > 0)
			{
				localCounter = ushort.MaxValue;
			}
			else
			{
				localCounter = 0;
			}
		}
	}

	/// <summary>
	/// Applies the update once, at the first still-locked achievement of the type, then tests the
	/// new value against the Count of that entry and of each later locked one, so tiers of one type
	/// can unlock together. For example, with Counts 10 and 50 and a value of 8, Increase by 5
	/// gives 13, which unlocks only the first tier. If no locked entry of the type exists, the
	/// counter stays unchanged.
	/// </summary>
	private void AuthUpdateAndUnlock(ref int localCounter, int remoteCounter, AchievementType achType, AchievementUpdateType updType)
	{
		if (!HasAuthority)
		{
			return;
		}
		bool updated = false;
		foreach (Achievement item in AchievementData.Instance.GetAchievementsByType(achType))
		{
			if (item.Achieved)
			{
				continue;
			}
			if (!updated)
			{
				switch (updType)
				{
				case AchievementUpdateType.Increase:
					localCounter += remoteCounter;
					break;
				case AchievementUpdateType.Replace:
					localCounter = remoteCounter;
					break;
				}
				// Without this flag, a type with several entries would add remoteCounter once per
				// entry.
				updated = true;
			}
			if (localCounter >= item.Count)
			{
				AuthUnlockAchievement(item);
			}
			SetDirty();
		}
	}

	/// <summary>
	/// Sets the flag when increased is at least 1 (and clears it otherwise), then unlocks if it is
	/// set. The loop returns at the first entry that is already Achieved, so entries after it are
	/// not visited.
	/// </summary>
	private void AuthUpdateAndUnlock(ref bool counter, int increased, AchievementType type)
	{
		if (!HasAuthority)
		{
			return;
		}
		foreach (Achievement item in AchievementData.Instance.GetAchievementsByType(type))
		{
			if (item.Achieved)
			{
				return;
			}
			counter = increased >= 1;
			if (counter)
			{
				AuthUnlockAchievement(item);
			}
			SetDirty();
		}
	}

	/// <summary>
	/// Runs when Steam delivers the user's stats. Callbacks for another game, or that arrive while
	/// Steam is uninitialized, are ignored.
	/// </summary>
	private void OnUserStatsReceived(UserStatsReceived_t pCallback)
	{
		if (!SteamManager.Initialized || (ulong)m_GameID != pCallback.m_nGameID)
		{
			return;
		}
		if (EResult.k_EResultOK == pCallback.m_eResult)
		{
			Debug.Log("Received stats and achievements from Steam\n");
			foreach (Achievement item in AchievementData.Instance.GetAchievements())
			{
				// Writes the unlocked state straight into the entry through the out parameter, so
				// achievements already unlocked on Steam are skipped by later updates and scans.
				if (SteamUserStats.GetAchievement(item.ID, out item.Achieved))
				{
					item.Name = SteamUserStats.GetAchievementDisplayAttribute(item.ID, "name");
					item.Description = SteamUserStats.GetAchievementDisplayAttribute(item.ID, "desc");
				}
				else
				{
					Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + item.ID + "\nIs it registered in the Steam Partner site?");
				}
			}
		}
		else
		{
			Debug.Log("RequestStats - failed, " + pCallback.m_eResult);
		}
	}

	private void OnUserStatsStored(UserStatsStored_t pCallback)
	{
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			if (EResult.k_EResultOK == pCallback.m_eResult)
			{
				Debug.Log("StoreSteamUserStats - success");
			}
			else if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
			{
				Debug.Log("StoreStats - some failed to validate");
				// InvalidParam means Steam rejected some values, so a successful UserStatsReceived
				// is built and handled locally to re-read every entry's state from Steam.
				UserStatsReceived_t pCallback2 = default(UserStatsReceived_t);
				pCallback2.m_eResult = EResult.k_EResultOK;
				pCallback2.m_nGameID = (ulong)m_GameID;
				OnUserStatsReceived(pCallback2);
			}
			else
			{
				Debug.Log("StoreStats - failed, " + pCallback.m_eResult);
			}
		}
	}

	private void OnAchievementStored(UserAchievementStored_t pCallback)
	{
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			// A maximum progress of 0 marks a full unlock rather than a progress notification.
			if (pCallback.m_nMaxProgress == 0)
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
		}
	}

	/// <summary>
	/// Handler registered in OnInit; applies a counter update sent by another instance on this, the
	/// authority's, copy.
	/// </summary>
	private void OnAchievCounterUpdated(AchievCounterUpdatedCmd cmd)
	{
		AuthUpdateCounter(cmd.AchievType, cmd.Counter, cmd.UpdateType);
	}
}
