/*
 * Keeps a networked building's replicated BuildingData and its scene view in step. In OnInit it
 * shows the level already stored in the data, and the authority side empties the list of current
 * users and sizes the inventory. OnInit also registers the lock command handler and subscribes to
 * player removal. PreDeserialize remembers the level so PostDeserialize refreshes the view only
 * when incoming data changed it.
 */
using System.Collections;
using System.Linq;
using BrandNewUI;
using NetObjects;
using Steamworks;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Non-generic form bound to plain BuildingData.
/// </summary>
public class Building : Building<BuildingData>
{
}
public class Building<T> : Buildable<T>, IBuilding, IBuildable, IObjectModel, IStatHolder, INetBahaviour where T : BuildingData, new()
{
	public bool LockedForOrherPlayers => Data.Locked;

	public string EffectId => "Building" + (int)Level;

	public Sprite Image => m_Images[Index];

	/// <summary>
	/// Only the ids Shelter and Workshop count as enterable; any other id gives false.
	/// </summary>
	public bool IsEnterable
	{
		get
		{
			if (!(id == "Shelter"))
			{
				return id == "Workshop";
			}
			return true;
		}
	}

	[FormerlySerializedAs("images")]
	[SerializeField]
	private Sprite[] m_Images;

	[FormerlySerializedAs("slots")]
	[SerializeField]
	private int m_InventorySize;

	[FormerlySerializedAs("slotsPerLevel")]
	[SerializeField]
	private int m_SlotsPerLevel;

	[SerializeField]
	private WindowType m_WindowType;

	private Inventory m_Inventory;

	private ParticleSystem m_Dust;

	private bool m_IsSmokeVisible;

	private byte m_LastBuildingLevel;

	public bool IsInBuilding(KeyValueStorage.UID playerUID)
	{
		return Data.CurrentUsers.Contains(playerUID);
	}

	public WindowType WindowType => m_WindowType;

	/// <summary>
	/// Looked up on the same GameObject on first access and cached; it can be null, so OnInit
	/// checks it before resizing.
	/// </summary>
	public Inventory Inventory => m_Inventory ?? (m_Inventory = GetComponent<Inventory>());

	protected override void Awake()
	{
		base.Awake();
		if (this.transform.Find("Dust") != null)
		{
			m_Dust = this.transform.Find("Dust").GetComponentInChildren<ParticleSystem>();
		}
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		// Old level 0 brings the view up to the level already in the data; PostDeserialize makes
		// the same call with the remembered level.
		UpgradeView(0, Data.Level);
		if (HasAuthority)
		{
			Data.CurrentUsers.Clear();
			if (Inventory != null)
			{
				Inventory.AuthChangeSize(m_InventorySize);
			}
		}
		Identity.RegisterCommandHandler<LockBuildingCmd>(LockBuildingCmdHandler);
		LocalClient.PlayerRemoved += OnPlayerRemoved;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
	}

	public override void OnUninit()
	{
		base.OnUninit();
		LocalClient.PlayerRemoved -= OnPlayerRemoved;
	}

	private void OnPlayerRemoved(KeyValueStorage.UID playerUID, CSteamID steamId)
	{
		if (HasAuthority)
		{
			Data.CurrentUsers.Remove(playerUID);
			System.Collections.Generic.List<PlayerInfo> playerInfos = Locator.ObjectCreator.DirectorReplica.PlayerInfos;
			// Besides the leaving player, drops every user whose player info has no valid client
			// id; First expects each user to have an entry in PlayerInfos.
			Data.CurrentUsers.RemoveAll((KeyValueStorage.UID u) => !playerInfos.First((PlayerInfo i) => i.PlayerUID == u).ClientId.IsValid());
		}
	}

	public override bool CanUpgradeBy(Player upgrader, params IInventory[] inventories)
	{
		// Non-enterable buildings skip the base check and always report that they can be upgraded.
		if (!IsEnterable)
		{
			return true;
		}
		return base.CanUpgradeBy(upgrader, inventories);
	}

	private void LockBuildingCmdHandler(LockBuildingCmd cmd)
	{
		Data.Locked = cmd.Locked;
		SetDirty();
	}

	public void Smoke(bool visible)
	{
		m_IsSmokeVisible = visible;
		ParticleSystem componentInChildren = base.CurrentAnimator.GetComponentInChildren<ParticleSystem>();
		if (!(componentInChildren == null))
		{
			if (visible)
			{
				componentInChildren.Play();
			}
			else
			{
				componentInChildren.Stop();
			}
		}
	}

	public override IEnumerator Construction()
	{
		if (m_Dust != null)
		{
			m_Dust.Play();
		}
		yield return base.Construction();
	}

	protected override void PreDeserialize()
	{
		base.PreDeserialize();
		m_LastBuildingLevel = Data.Level;
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		if (m_LastBuildingLevel != Data.Level)
		{
			UpgradeView(m_LastBuildingLevel, Data.Level);
		}
	}
}
