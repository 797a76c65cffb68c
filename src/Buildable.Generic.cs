/*
 * A networked building with levels. Each level is a child Animator whose object is shown only
 * while the building is at that level. m_Costs holds the build cost at index 0, and at index n the
 * cost of going from level n to n+1. An upgrade arrives as a command and is paid inside a
 * transaction on the visitor's inventory. AuthUpgrade then swaps the view, stores the level and
 * sends an RPC that raises Upgraded. Users are added and removed by commands handled only with
 * authority.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

public class Buildable<T> : ObjectModel<T>, IBuildable, IObjectModel, IStatHolder, INetBahaviour where T : BuildableData, new()
{
	public event Action Upgraded = () => { };

	public bool AnimateBuild => m_AnimateBuild;

	public Cost[] Costs => m_Costs;

	public KeyValueStorage.UID OwnerUID => Data.OwnerUID;

	public string CustomName => Data.CustomName;

	public override string DebugInfo => base.DebugInfo + "\nLevel: " + (int)Data.Level + "\nOwner: " + Data.OwnerUID;

	[FormerlySerializedAs("animateBuild")]
	[SerializeField]
	private bool m_AnimateBuild = true;

	[FormerlySerializedAs("prepareMaterial")]
	[SerializeField]
	private Material m_PrepareMaterial;

	[FormerlySerializedAs("costs")]
	[SerializeField]
	private Cost[] m_Costs;

	protected Material m_BaseMaterial;

	private CapsuleCollider m_Area;

	[SerializeField]
	private Animator[] m_Levels;

	/// <summary>
	/// Falls back to the CapsuleCollider on this object.
	/// </summary>
	public CapsuleCollider Area => m_Area ?? GetComponent<CapsuleCollider>();

	public Stat Experience => GetStat(StatType.Experience);

	public byte Level
	{
		get
		{
			// A missing Data or a stored level below 1 counts as level 1, so Level is at least 1
			// and Index at least 0.
			if (Data != null && Data.Level >= 1)
			{
				return Data.Level;
			}
			return 1;
		}
	}

	/// <summary>
	/// With four costs (the build cost plus three upgrades), a building at level 3 still has an
	/// upgrade and one at level 4 does not. MAX_LEVEL caps upgrades at level 10 whatever the
	/// array's length.
	/// </summary>
	public bool HasUpgrade => Level < m_Costs.Length && Level < MAX_LEVEL;

	public Cost UpgradeCost
	{
		get
		{
			// UpgradeCost is m_Costs[Level], the cost of going from the current level to the next:
			// at level 2 it is m_Costs[2]. It is null past the end of the array.
			if (m_Costs.Length <= Index + 1)
			{
				return null;
			}
			return m_Costs[Index + 1];
		}
	}

	public Animator CurrentAnimator
	{
		get
		{
			try
			{
				return GetAnimator(Level);
			}
			catch
			{
				Debug.LogError(("Index " + Index + " out of range"));
				return null;
			}
		}
	}

	protected int Index => Level - 1;

	protected Animator[] Levels
	{
		get
		{
			// Serialized animators are used as given. Otherwise every Animator in the children is
			// taken, ordered by object name, and cached in m_Levels.
			if (m_Levels != null && m_Levels.Count() > 0)
			{
				return m_Levels;
			}
			m_Levels = (from l in GetComponentsInChildren<Animator>()
				orderby (l).name
				select l).ToArray();
			// Only the first level's object stays active after the lookup.
			for (int i = 1; i < m_Levels.Length; i++)
			{
				(m_Levels[i]).gameObject.SetActive(false);
			}
			return m_Levels;
		}
	}

	private const int MAX_LEVEL = 10;

	private JobMaker m_Jobber;

	protected override void Awake()
	{
		base.Awake();
		Renderer val = GetComponentInChildren<MeshRenderer>();
		if (val == null)
		{
			val = GetComponentInChildren<SkinnedMeshRenderer>();
		}
		// The material of the first MeshRenderer, or else of the first SkinnedMeshRenderer, is
		// kept as the one Construction puts back after PrepareView.
		m_BaseMaterial = val.material;
	}

	private void UpdateEnabled(bool enable)
	{
		BuildingUsable component = GetComponent<BuildingUsable>();
		if (component != null)
		{
			component.enabled = enable;
		}
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		// Every change of the data's level runs UpgradeView, which swaps the level object that is
		// shown.
		Data.LevelChanged += UpgradeView;
		Identity.RegisterCommandHandler<AddOrRemoveUserCmd>(AddOrRemoveUserCmdHandler);
		Identity.RegisterCommandHandler<ChangeCustomNameCmd>(ChangeCustomNameCmdHandler);
		Identity.RegisterCommandHandler<UpgradeBuildingCmd>(delegate(UpgradeBuildingCmd cmd)
		{
			Player player = Locator.ObjectCreator.Get<Player>(cmd.VisitorUID);
			// Paying and upgrading run inside a transaction on the visitor's inventory, and the
			// new level is one above the current one.
			TryTransactionWithSimple(player.Inventory.UID, delegate
			{
				UpgradeCost.Pay(player);
				AuthUpgrade((byte)(Level + 1));
			});
		});
		Identity.RegisterRPCHandler<BuildingUpgradedRpc>(delegate
		{
			// Every receiver of the RPC raises Upgraded. The event starts with an empty handler,
			// so raising it needs no null check.
			this.Upgraded();
		});
	}

	/// <summary>
	/// Created on first use with this object's name as owner; ToggleUsable runs as its coroutine.
	/// </summary>
	private JobMaker Jobber => m_Jobber ?? (m_Jobber = JobMaker.CreateJobMakerWithOwner(this.name));

	protected override void OnEnabledAndInitialized(bool hasAuthority)
	{
		base.OnEnabledAndInitialized(hasAuthority);
		// Each time the building is enabled and initialized, its BuildingUsable is switched off
		// for four seconds.
		Jobber.StartCoroutine(ToggleUsable());
	}

	private IEnumerator ToggleUsable()
	{
		UpdateEnabled(false);
		yield return new WaitForSeconds(4f);
		UpdateEnabled(true);
	}

	public void CmdAddUser(KeyValueStorage.UID userUID)
	{
		SendCommand(new AddOrRemoveUserCmd
		{
			Action = BuildingUserAction.Add,
			UserUID = userUID
		});
	}

	public void CmdRemoveUser(KeyValueStorage.UID userUID)
	{
		SendCommand(new AddOrRemoveUserCmd
		{
			Action = BuildingUserAction.Remove,
			UserUID = userUID
		});
	}

	public void CmdRemoveAllUsers()
	{
		SendCommand(new AddOrRemoveUserCmd
		{
			Action = BuildingUserAction.RemoveAll
		});
	}

	private void ChangeCustomNameCmdHandler(ChangeCustomNameCmd cmd)
	{
		Data.CustomName = cmd.Name;
		SetDirty();
	}

	private void AddOrRemoveUserCmdHandler(AddOrRemoveUserCmd cmd)
	{
		if (!HasAuthority)
		{
			Debug.LogError((object)"Trying to add user to building without authority");
			return;
		}
		switch (cmd.Action)
		{
		case BuildingUserAction.Add:
			// Adding a user who is already present, or removing one who is absent, changes
			// nothing; only a real change marks the data dirty.
			if (!Data.CurrentUsers.Contains(cmd.UserUID))
			{
				Data.CurrentUsers.Add(cmd.UserUID);
				SetDirty($"Add user with uid {cmd.UserUID}");
			}
			break;
		case BuildingUserAction.Remove:
			if (Data.CurrentUsers.Contains(cmd.UserUID))
			{
				Data.CurrentUsers.Remove(cmd.UserUID);
				SetDirty($"Remove user with uid {cmd.UserUID}");
			}
			else
			{
				Debug.LogErrorFormat("User with UID {0} doesn't exists in buiding {1} UID:{2}", new object[3] { cmd.UserUID, Id, UID });
			}
			break;
		case BuildingUserAction.RemoveAll:
			// Each current user gets a close command first. The loop goes over a copy of the list,
			// which is cleared afterwards.
			foreach (KeyValueStorage.UID item in Data.CurrentUsers.ToList())
			{
				SendCommand(new OpenOrCloseBuildingCmd
				{
					Receiver = (uint)item,
					Action = PlayerBuildingAction.Close
				});
			}
			Data.CurrentUsers.Clear();
			SetDirty("Remove all users");
			break;
		}
	}

	public bool CanPayBuildCost(Player visitor)
	{
		// With no costs the building is free to build.
		if (m_Costs.Length == 0)
		{
			return true;
		}
		return m_Costs[0].CanPay(visitor);
	}

	protected Animator GetAnimator(int level)
	{
		try
		{
			// Levels 0 and 1 both map to the first animator. A level beyond the array logs an
			// error and gives null.
			return Levels[(level != 0) ? (level - 1) : 0];
		}
		catch (Exception)
		{
			Debug.LogErrorFormat("No animator at level {0} of building {1}", new object[2] { level, this.name });
			return null;
		}
	}

	public virtual bool CanUpgradeBy(Player upgrader, params IInventory[] inventories)
	{
		if (HasUpgrade && UpgradeCost.CanPay(upgrader, inventories))
		{
			// An upgrade has to exist and its cost has to be payable from the given inventories,
			// and even then only the owner may upgrade.
			return Data.OwnerUID == upgrader.UID;
		}
		return false;
	}

	public void AuthUpgrade(byte toLevel)
	{
		if (!HasAuthority)
		{
			Debug.LogError((object)"Trying to upgrade building without authority");
			return;
		}
		if (Data == null)
		{
			Debug.LogError((object)"Building data is null!");
			return;
		}
		// The view is swapped from the old level to the new one before the new level is stored.
		UpgradeView(Data.Level, toLevel);
		Data.Level = toLevel;
		SetDirty();
		SendRpc<BuildingUpgradedRpc>(new BuildingUpgradedRpc(), true, Channel.ReliableSequenced, true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Moves layer 0's current state to normalized time 1, its end, so an enabled building
		// shows the end of its animation instead of replaying it.
		CurrentAnimator.Play(0, 0, 1f);
	}

	protected virtual void UpgradeView(byte fromLevel, byte toLevel)
	{
		// If there is no animator for the old level, nothing changes, not even the new level's
		// object.
		Animator animator = GetAnimator(fromLevel);
		if (!(animator == null))
		{
			animator.gameObject.SetActive(false);
			Animator animator2 = GetAnimator(toLevel);
			if (!(animator2 == null))
			{
				animator2.gameObject.SetActive(true);
				if (animator2.runtimeAnimatorController != null)
				{
					// Normalized time 1 skips the new level's animation to its end.
					animator2.Play(0, 0, 1f);
				}
			}
		}
	}

	private void SetMaterial(Material material)
	{
		// Only renderers under the current level's animator change material.
		foreach (MeshRenderer meshRenderer in (CurrentAnimator).GetComponentsInChildren<MeshRenderer>())
		{
			meshRenderer.material = material;
		}
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in (CurrentAnimator).GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			skinnedMeshRenderer.material = material;
		}
	}

	public virtual void PrepareView()
	{
		// While being prepared, the area collider is off and the building shows m_PrepareMaterial.
		if (Area != null)
		{
			Area.enabled = false;
		}
		SetMaterial(m_PrepareMaterial);
	}

	public virtual IEnumerator Construction()
	{
		this.Sound.CmdPlay(SoundType.BuildingConstruction, 10f, false, true);
		SetMaterial(m_BaseMaterial);
		if (m_AnimateBuild)
		{
			if (CurrentAnimator.runtimeAnimatorController != null)
			{
				CurrentAnimator.Play(0);
			}
			// The wait lasts as long as the animator's current state on layer 0, so the collider
			// comes back after the build animation.
			yield return new WaitForSeconds(CurrentAnimator.GetCurrentAnimatorStateInfo(0).length);
		}
		// Without animation, the collider is enabled right after the base material is restored.
		if (Area != null)
		{
			Area.enabled = true;
		}
	}
}
