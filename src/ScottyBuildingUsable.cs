/*
 * Building usable that adds two conditions: the item taker must be IsActive and the building must
 * not be LockedForOrherPlayers. When usable, it sends the taker a command carrying the current day
 * count and the sender's UID. OnValidate caches both components.
 */
using Transport;
using UnityEngine;

public class ScottyBuildingUsable : BuildingUsable
{
	[HideInInspector, SerializeField]
	private FetchQuestItemTaker m_Scotty;
	[SerializeField, HideInInspector]
	private Building m_Building;

	void OnValidate()
	{
		m_Scotty = GetComponent<FetchQuestItemTaker>();
		m_Building = GetComponent<Building>();
	}

	public override bool CanBeUsedBy(Player sender)
	{
		var canBeUsed = base.CanBeUsedBy(sender) &&
		                m_Scotty.IsActive &&
		                !m_Building.LockedForOrherPlayers;
		if (canBeUsed)
		{
			m_Scotty.SendCommand(new SendLastScottyActivateDate
			{
				Day = Locator.DayNightControl.DayCount,
				UID = sender.UID
			});
		}
		return canBeUsed;
	}
}
