/*
 * Networked actor for one player character. It finds its sibling components lazily, registers
 * command and RPC handlers in OnInit, and routes input, item use, pickup, combat, death and
 * resurrection through those components. Methods prefixed Auth act only on the copy that has
 * authority: they write to Data and then call SetDirty so the change is serialized, while
 * PostDeserialize re-applies effect visuals, environment and the shard light from the synced Data.
 * Many features run as a command that is answered with an RPC, such as roasting, teleporter FX and
 * the suit. Pickup runs in two steps, a local prediction followed by a response command that adds
 * the items for real and drops any overflow. The static Players list holds instances between
 * OnInit and OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BrandNewUI;


using Colorful;

using KeyValueStorage;

using NetObjects;


using Transport;

using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using NewNetMsg;


/// <summary>
/// Unity adds a PlayerVisibilityUpdater automatically whenever this component is added to an
/// object.
/// </summary>
[RequireComponent(typeof(PlayerVisibilityUpdater))]
public class Player : Actor<PlayerData>
{
	/// <summary>
	/// Backing field for Character; PlayerCharacter.None means the name lookup has not matched yet.
	/// </summary>
	private PlayerCharacter _character;

	public List<string> droppable;

	/// <summary>
	/// Bounds of the random multiplier that GetDamage applies to strong attacks; a roll of 2.0
	/// doubles the damage modifier.
	/// </summary>
	private const float MIN_STRONG_DAMAGE_MODIFER = 1.5f;
	private const float MAX_STRONG_DAMAGE_MODIFER = 2.5f;

	/// <summary>
	/// Sibling component references, each filled by its property below on first read and cached
	/// after that.
	/// </summary>
	private PlayerCreatures m_Creatures;
	private Equipment m_Equipment;
	private PlayerInventory m_Inventory;
	private PlayerDetection m_Detiction;
	private MindSystem m_MindSystem;
	private PlayerBuildings m_Buildings;
	private SteamAchievements m_SteamAchievements;
	private PlayerExperience m_Experience;
	private PlayerSkills m_Skills;
	private CraftSystem m_CraftSystem;
	private PlayerStateController m_States;
	private PlayerWindows m_Windows;
	private TutorialHintSystem m_Tutorial;
	private NetObjects.NewTutorial m_NewTutorial;
	private QuestSystem m_QuestSystem;
	private PlayerCmdUsable m_PlayerCmdUsable;
	private NetObjects.PlayerTinkeringController m_TinkeringController;
	private JobMaker m_JobMaker;

	private bool attacking;

	public PlayerCharacter Character
	{
		get
		{
			// None is the unresolved value. The first PlayerCharacter name found in the object name
			// or id is cached. If none matches, the search runs again on every read.
			if (_character == PlayerCharacter.None)
			{
				var name = gameObject.name;
				var characters =  Enum.GetValues(typeof(PlayerCharacter)).Cast<PlayerCharacter>();
				foreach (var c in characters)
				{
					if (name.Contains(c.ToString()) || id.Contains(c.ToString()))
					{
						_character = c;
						break;
					}
				}
			}
			return _character;
		}
	}

    [Obsolete]
    public static NetworkInstanceId localId
    {
        get
        {
            return NetworkInstanceId.Invalid;
        }
    }

	public TargetLockController TargetLockController { get; private set; }

	public bool RemoteReflect { get; set; }

	public PlayerCreatures Creatures
	{
		get { return m_Creatures ?? (m_Creatures = GetComponent<PlayerCreatures>()); }
	}

	public Equipment equipment
	{
		get { return m_Equipment ?? (m_Equipment = GetComponent<Equipment>()); }
	}

	public new PlayerControl Control
	{
		get { return (PlayerControl)base.Control; }
	}

	public PlayerInventory Inventory
	{
		// Unlike the other lookups, the inventory is searched through ComponentHelper with
		// children first, so it may sit on a child object.
		get { return m_Inventory ?? (m_Inventory = ComponentHelper.FindComponentInGameObject<PlayerInventory>(gameObject, ComponentHelper.SeekPriority.ChildrenFirst)); }
	}

	private PlayerDetection detection
	{
		// Detection is searched in children; TargetLockController reads its visible creatures
		// through this property.
		get { return m_Detiction ?? (m_Detiction = GetComponentInChildren<PlayerDetection>()); }
	}

	public MindSystem MindSystem
	{
		get { return m_MindSystem ?? (m_MindSystem = GetComponent<MindSystem>()); }
	}

	public PlayerBuildings Buildings
	{
		get { return m_Buildings ?? (m_Buildings = GetComponent<PlayerBuildings>()); }
	}

	public SteamAchievements SteamAchievements
	{
		get { return m_SteamAchievements ?? (m_SteamAchievements = GetComponent<SteamAchievements>()); }
	}

	public PlayerExperience Experience
	{
		get { return m_Experience ?? (m_Experience = GetComponent<PlayerExperience>()); }
	}

	public PlayerSkills Skills
	{
		get { return m_Skills ?? (m_Skills = GetComponent<PlayerSkills>()); }
	}

	public CraftSystem CraftSystem
	{
		get { return m_CraftSystem ?? (m_CraftSystem = GetComponent<CraftSystem>()); }
	}

	public PlayerStateController States
	{
		get { return m_States ?? (m_States = GetComponent<PlayerStateController>()); }
	}

	public PlayerWindows Windows
	{
		get { return m_Windows ?? (m_Windows = GetComponent<PlayerWindows>()); }
	}

	public TutorialHintSystem Tutorial
	{
		get { return m_Tutorial ?? (m_Tutorial = GetComponent<TutorialHintSystem>()); }
	}

	public NetObjects.NewTutorial NewTutorial
	{
		get { return m_NewTutorial ?? (m_NewTutorial = GetComponent<NetObjects.NewTutorial>()); }
	}

	public QuestSystem QuestSystem
	{
		get { return m_QuestSystem ?? (m_QuestSystem = GetComponent<QuestSystem>()); }
	}

	public PlayerCmdUsable PlayerCmdUsable
	{
		get { return m_PlayerCmdUsable ?? (m_PlayerCmdUsable = GetComponent<PlayerCmdUsable>()); }
	}

	public NetObjects.PlayerTinkeringController TinkeringController
	{
		get { return m_TinkeringController ?? (m_TinkeringController = GetComponent<NetObjects.PlayerTinkeringController>()); }
	}

	private JobMaker JobMaker
	{
		// Created on first access with this object's name as owner; the resurrection, teleporter
		// FX and vignette coroutines are started through it instead of on this component.
		get { return m_JobMaker ?? (m_JobMaker = global::JobMaker.CreateJobMakerWithOwner(name)); }
	}

	/// <summary>
	/// Every event starts with an empty handler, so the code below invokes them without null
	/// checks.
	/// </summary>
	public event Action<float> CameraAngleChanged = (a) => { };
	public event Action<int> DaysSurvivedChanged = (a) => { };
	public event Action<Item> ItemPickUped = (a) => { };
    /// <summary>
    /// Называется почти все что готовится в котле
    /// </summary>
    public event Action<Item> ItemRoasted = (a) => { };
	public event Action<string, CustomTextNotificationType> CustomTextNotifyRecieved = (a, b) => { };
	public event Action<PlayerEnv, PlayerEnv> OnPlayerEnvironmentChange = (a,b) => { };
	public event Action<bool, UID> BoolStartSearchingWithTerminal = (a,b) => { };
	public event Action<string, bool> OnRemoteConsoleCommand = (a, b) => { };
    public delegate void SubtitlesDelegate(string name, string text, float time);
    public event SubtitlesDelegate SubtitlesShowed = (a, b, c) => { };

    /// <summary>
    /// Filled in OnInit and emptied in OnDestroy; AllPlayers asks the object creator instead of
    /// reading this list.
    /// </summary>
    public static List<Player> Players = new List<Player>();
	public IEnumerable<Player> AllPlayers { get { return Locator.ObjectCreator.GetObjectsOfType<Player>(); } }

	public override bool Attackable
	{
		get
		{
			// A player who is not standing can't be attacked, even when the base rules allow it.
			return base.Attackable && Control.Standing;
		}
	}

	/// <summary>
	/// Always the first entry of the local client's players, whichever Player instance is asked.
	/// </summary>
	public PlayerId PlayerId => LocalClient.MyInfo.Players.First();

	public bool InSprint
	{
		get
		{
			return Control.InSprint;
		}
	}

	/// <summary>
	/// True only when the equipped weapon hits as a sword or a spear; the hit handlers send
	/// tutorial attack events only in that case.
	/// </summary>
	private bool HasWeaponToStongAttack
	{
		get
		{
			var tool = equipment.EquippedWeapon;
			if (tool != null)
			{
				var weapon = Weapon.Info(tool.id);
				if (weapon != null && (weapon.hit == WeaponHit.Sword || weapon.hit == WeaponHit.Spear))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Rollback command for taking a world item. LocalApply performs the pickup and hides or
	/// relabels the item object, RemoteApply writes the leftover count onto the item model, and
	/// Revert takes the picked amount back out. Only LeftCount is serialized after the base data,
	/// so the receiving side learns how much stayed on the ground.
	/// </summary>
	public class PickupRollbackCmd : RollbackCommand
	{
		public int LeftCount;
		private readonly Player m_Player;
		private Item m_Item;
		private int m_LeftInStack;
		public override CustomMsgType MsgType
		{
			get
			{
				return CustomMsgType.PickupRollback;
			}
		}

		/// <summary>
		/// Used when the command is built from a message; m_Player and m_Item stay null then, so
		/// such an instance only suits Check and RemoteApply, which touch neither.
		/// </summary>
		public PickupRollbackCmd()
		{
		}

		/// <summary>
		/// Writes LeftCount after the base fields; Deserialize reads it back in the same order.
		/// </summary>
		public override void Serialize(Transport.NetworkWriter writer)
		{
			base.Serialize(writer);
			writer.Write(LeftCount);
		}

		public override void Deserialize(Transport.NetworkReader reader)
		{
			base.Deserialize(reader);
			LeftCount = reader.ReadInt32();
		}

		public PickupRollbackCmd(Player player, Item item)
		{
			m_Player = player;
			m_Item = item;
		}

		public override bool LocalApply()
		{
			// When the item fits nowhere, listeners get a null pickup and the command reports
			// failure without touching the world object.
			if (!m_Player.CanEquipOrAddToInventory(m_Item, m_Player))
			{
				m_Player.ItemPickUped(null);
				return false;
			}

			// AuthPickup returns how many units did not fit; that number is kept both for Revert
			// and for serialization.
			m_LeftInStack = m_Player.AuthPickup(m_Item);
			LeftCount = m_LeftInStack;

			var go = GetReceiver().gameObject;
			var hint = go.GetComponent<IHint>();

			// Example: five units of an item with three taken leave LeftCount 2, and the hint
			// shows the title followed by " (2)"; with one left only the title is shown.
			if (LeftCount > 0)
			{
				string hintText = Item.Title(m_Item.id);
				if (LeftCount > 1)
				{
					hintText += string.Format(" ({0})", LeftCount);
				}
				
				hint.UpdateHintContent(hintText);
			}
			else
			{
				// When everything was taken, the world object is hidden and its hint is switched
				// off for all three owner types.
				go.SetActive(false);
				if (hint != null)
				{
					hint.ActivateHint(false, OwnerType.Overlap);
					hint.ActivateHint(false, OwnerType.Mouse);
					hint.ActivateHint(false, OwnerType.None);
				}
			}

			// Succeeds when at least one unit moved; for an item of count 5 with 5 left, nothing
			// was taken and the result is false.
			return m_LeftInStack != m_Item.Count;
		}

		public override bool Check()
		{
			// The command applies only while its receiver object still exists.
			return Locator.ObjectCreator.Get(Receiver) != null;
		}

		public override void RemoteApply(bool success)
		{
			// When the receiver is no longer an item model, a delete is requested instead of
			// updating it.
			var itemModel = Locator.ObjectCreator.Get<IItemModel>(Receiver);
			if (itemModel == null)
			{
				Locator.ObjectCreator.RequestDelete(Receiver);
				return;
			}

			var item = itemModel.Item;
			// The model's count becomes the leftover; when the pickup succeeded and nothing is
			// left, the model is deleted.
			item.Count = LeftCount;
			itemModel.AuthUpdateItem(item);
			if (success && itemModel.Item.Count <= 0)
			{
				Locator.ObjectCreator.RequestDelete(Receiver);
			}
		}

		public override void Revert()
		{
			// Removes the amount that was actually taken: an item of count 5 with 2 left removes 3
			// again, then the world object is shown.
			m_Player.AuthRevertPickup(new Item(m_Item.id, m_Item.Count - m_LeftInStack));

			var receiver = GetReceiver();
			if (receiver)
				receiver.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Parent transform for spawned teleporter particles, exposed as FXRoot.
	/// </summary>
	[SerializeField]
	private Transform m_FXRoot;
	[SerializeField]
    private Light m_ShinyShard;

	/// <summary>
	/// Per vital stat type name, whether that stat is at or below zero; OnVitalStatChange starts
	/// dying while any entry is true.
	/// </summary>
	private Dictionary<string, bool> diesReason = new Dictionary<string, bool>();

    private List<IObserver> observers = new List<IObserver>();

    private float unlocalHp = 100;

	private List<VisualEffect> m_VisualEffects = new List<VisualEffect>();
	public bool gameEndReached;
	private bool isGodMode;
	private bool dying;

	private FastVignette m_DanielCocktailVignette;
	private FastVignette DanielCocktailVignette
	{
		get
		{
			// The vignette is picked by its exact color from the FastVignette components on the
			// camera, then cached.
			return m_DanielCocktailVignette ?? (m_DanielCocktailVignette = CameraMovement.instance.GetComponents<FastVignette>().Where(v => v.Color == new Color(0.49f, 0, 0.86f)).FirstOrDefault());
		}
	}

	[SerializeField]
	private GameObject m_TeleporterFXParticles;
	/// <summary>
	/// Live teleporter FX instances; each TeleporterFX coroutine destroys the whole list when its
	/// wait ends.
	/// </summary>
	private List<GameObject> m_TeleporterFX = new List<GameObject>();

	/// <summary>
	/// Last environment reported through OnPlayerEnvironmentChange, so listeners get both the old
	/// and the new value.
	/// </summary>
	private PlayerEnv m_LastEnvironment;

	/// <summary>
	/// Spawns one particle object under FXRoot, plays the on or off animation, waits duration
	/// seconds and then destroys every instance in the list. An earlier call that finishes first
	/// therefore also removes FX spawned by a later, still running call.
	/// </summary>
	private IEnumerator TeleporterFX(bool activate, float duration)
	{
		GameObject fx = Instantiate(m_TeleporterFXParticles, FXRoot);
		fx.transform.localPosition = new Vector3(0, 1.5f, 0);
		fx.transform.rotation = Quaternion.identity;
		m_TeleporterFX.Add(fx);

		fx.GetComponent<Animator>().Play(Animator.StringToHash(activate ? "TeleportOn" : "TeleportOff"));
		yield return new WaitForSeconds(duration);

		foreach (var teleporter in m_TeleporterFX)
		{
			Destroy(teleporter);
		}
		m_TeleporterFX.Clear();
	}

	public override void OnInit(bool hasAuthority)
    {
        // First-time setup runs once per player data, guarded by the persisted
        // AdditionalDataGenerated flag. Satiety starts at 85 percent of its maximum, so a maximum
        // of 100 gives 85.
        if (hasAuthority && !Data.AdditionalDataGenerated)
        {
            AddInitialStats();
            satiety.value = satietyMax.value * 85 * 0.01f;

			// AuthResetPlayerProgress returns early in EZ mode, so there the Mobility point is
			// granted directly below instead of through HardEffectsReset.
			AuthResetPlayerProgress();

			if (Locator.GameInfo.GameMode == GameMode.EZ)
			{
				Experience.AuthAddPoint(ExperienceType.Mobility);
			}

			Data.AdditionalDataGenerated = true;
            SetDirty(null);
        }

		// Includes inactive children; the result may be null, which HandleDeadState checks for.
		breath = GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault(p => p.name.Contains("Dihanie"));
		Players.Add(this);

	    // AuthDropAfterDeath and AuthResurrect use this dropper without a null check, so it is
	    // added here when the prefab lacks one.
	    if (this.GetComponent<HoleEdgeItemDropper>() == null)
	        gameObject.AddComponent<HoleEdgeItemDropper>();

        // Experience is set up with the SkillLearning stat before base.OnInit runs.
        Experience.Initialize(skillLearning);
		base.OnInit(hasAuthority);

		// Looks the terminal up by the UID carried in the command and starts it for this player;
		// an unknown UID does nothing because of the null-conditional call.
		Identity.RegisterCommandHandler<El_Kostil_Ending_two_Rpc_Garbage_Rewёrk>(cmd =>
        {
            Locator.ObjectCreator.Get<EndingTwoTerminal>(cmd.EndngTerminalUID)?.StartGarbage(this);
        });

        //Inventory cmds
        Identity.RegisterCommandHandler<InvEatResourceCmd>(RouteInvCommand);
		Identity.RegisterCommandHandler<InvAddScrapCmd>(RouteInvCommand);
		Identity.RegisterCommandHandler<InvAddOrThrowCmd>(RouteInvCommand);
		Identity.RegisterCommandHandler<InvRemoveItemCmd>(RouteInvCommand);

		// Roasting runs as ItemRoastedCmd, then ItemRoastedRpc sent out again, then the
		// ItemRoasted event raised wherever the RPC arrives.
		Identity.RegisterRPCHandler<ItemRoastedRpc>(ItemRoastedRpcHandler);
        Identity.RegisterCommandHandler<ItemRoastedCmd>(ItemRoastedCmdHandler);

		Identity.RegisterCommandHandler<ResurrectCmd>(ResurrectCmdHandler);

        Identity.RegisterCommandHandler<ShowSubtitlesCmd>(cmd =>
        {
            SubtitlesShowed(cmd.Name, cmd.Text, cmd.Time);
        });

        Identity.RegisterCommandHandler<ScrapSourceBackMappingsCmd>(cmd =>
        {
            BoolStartSearchingWithTerminal(cmd.IsRegister, cmd.TerminalUID);
        });

        Identity.RegisterCommandHandler<ItemPickupedNotifyCmd>(cmd =>
        {
            ItemPickUped(cmd.Item);
        });

		Identity.RegisterCommandHandler<CustomTextNotifyCmd>(cmd =>
        {
			CustomTextNotifyRecieved(cmd.Text, cmd.Type);
		});

		Identity.RegisterCommandHandler<ReturnToStartTileCmd>(ReturnToStartTileHandler);

	    Identity.RegisterCommandHandler<PlayTeleporterFXCmd>(cmd =>
	    {
			// The teleporter command is turned into an RPC, and each copy that receives the RPC
			// runs the FX coroutine itself.
			SendRpc(new PlayTeleporterFXRpc { Activate = cmd.Activate, Duration = cmd.Duration }, true);
	    });
	    Identity.RegisterRPCHandler<PlayTeleporterFXRpc>(rpc =>
	    {
			JobMaker.StartCoroutine(TeleporterFX(rpc.Activate, rpc.Duration));
		});

		Identity.RegisterCommandHandler<ChangePlayerEnviromentCmd>(cmd =>
		{
			AuthChangeEnvironment(cmd.TargetEnviroment);
		});

		Identity.RegisterCommandHandler<RemoteCommandCmd>(cmd =>
		{
			// With RemoteReflect set, the console text is echoed back to the sender with
			// ShowInConsole off instead of being handled here.
			if (RemoteReflect)
			{
				SendCommand(new RemoteCommandCmd
				{
					Receiver = (uint)cmd.Sender,
					CommandText = cmd.CommandText,
					ShowInConsole = false
				});
			}
			else
			{
				if (OnRemoteConsoleCommand != null)
					OnRemoteConsoleCommand(cmd.CommandText, cmd.ShowInConsole);
			}
		});

		// The suit is toggled by RPC on every copy; AuthSetKaban sends it.
		Identity.RegisterRPCHandler<SuitRpc>(rpc =>
		{
			VisualSetKaban(rpc.Active);
		});

		Identity.RegisterCommandHandler<PickupItemResponseCmd>(PickupResponseCmdHandler);

		// Copies without authority follow state changes so PlayerCmdUsable is active only while
		// this player is near death.
		if (!hasAuthority)
		{
			States.StateChanged += OnPlayerStateChnaged;
		}

		// Authority-only setup: non-skill effects are reset, a valid creature restores
		// DomesticateCreature, and the listeners added here are removed again in OnDestroy.
		if (hasAuthority)
        {
             SoftEffectsReset();
            if (Creatures.HasValidCreature)
            {
                AuthAddEffect("DomesticateCreature");
            }

            Locator.DayNightControl.DayCounted += OnDayCounted;
			PlayerCmdUsable.UsedAuthAfterTinkering += OnUsedAfterTinkering;
            Locator.ObjectCreator.MapController.TilesOpened += OnTilesOpened;

            Locator.ObjectCreator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
            Locator.ObjectCreator.QuestSystem.OnQuestStateChange += OnQuestStateChange;

            (Control as PlayerControl).AuthSetLie();
        }

        // The delta filters clamp gains to the maximum, and the change listeners track whether
        // warm or satiety has hit zero.
        warm.onDelta = WarmDelta;
        warm.OnChange += OnVitalStatChange;
        satiety.onDelta = SatietyDelta;
        satiety.OnChange += OnVitalStatChange;

        try
        {
            // When construction throws ArgumentException, TargetLockController stays null;
            // OnUpdate checks for that, but AuthUpdateControls reads it directly.
            TargetLockController = new TargetLockController(transform, targetLockDistance, () => detection.CurrentVisibleCreatures, () => !Dead);
        }
        catch (ArgumentException exception)
        {
            Debug.LogError(exception.Message);
        }

		// Every crafted item notifies the quest system by recipe id and the tutorial by item id.
		CraftSystem.OnItemCrafted += (reciept, item) =>
        {
            QuestSystem.NotifyEvent(new QuestEvent.Craft(reciept.Id));
			NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.Craft, item.id));
		};

        Skills.SkillLearned += OnSkillLearnedWithAuthority;
        // Restores the suit visual from synced data when the player was already wearing it.
        if (Data.InSuit) { VisualSetKaban(true); }
    }

    public override void OnUninit()
    {
        base.OnUninit();
        // Only the authoritative copy removes this character's custom map mark.
        if (HasAuthority)
        {
            Locator.ObjectCreator.MapController.UnregisterCustomMapMark(Character);
        }
    }

    private void OnQuestStateChange(string questID, CompletionState state, UID a)
    {
        // Only completed quests are reported to analytics.
        if (state == CompletionState.Completed)
            MainAnalytic.QuestComplete(this, questID);
    }

    private void OnQuestStepComplete(string questID, string stepID)
    {
        MainAnalytic.QuestStepComplete(this, questID, stepID);
    }

    private void OnTilesOpened(UID openerUID, IEnumerable<Index> tiles)
    {
        // Each tile counts once toward analytics and the tile achievement when this player opened
        // it or no opener was given; three tiles opened together raise the counter by 3.
        foreach (var index in tiles)
        {
            if (!openerUID.IsValid || openerUID == UID)
            {
                MainAnalytic.TileOpened(this, index, Locator.World.GetTileId(index));
                SteamAchievements.UpdateCounter(AchievementType.TILE, 1, AchievementUpdateType.Increase);
            }
        }
    }

    private void ReturnToStartTileHandler(ReturnToStartTileCmd cmd)
    {
        // Unique buildings that are still placed are packed: their map entry and network object
        // are removed, the building is marked packed with an invalid UID, and the change is
        // synced.
        foreach (var building in Buildings)
        {
            if (Buildings.IsUnique(building.ID) && !building.IsPacked)
            {
                Locator.ObjectCreator.MapController.UnregisterMapObeject(building.UID);
                Locator.Client.RequestDelete(building.UID, null, true);

                building.IsPacked = true;
                building.UID = UID.Invalid;
                SetDirty("ReturnToStartTileHandler PackupBuilding");
            }
        }

        // After the move, the tile code is refreshed so the network transform matches the new
        // tile.
        transform.position = Locator.ObjectCreator.World.GetPlayerStartPosition(this);
        GetComponent<NetTransformBehaviour>().AuthUpdateTileCode();

        bool isHubActive = Locator.DayNightControl.HubCounter.Alive && Locator.DayNightControl.HubCounter.Active;
        bool isHubVisited = Locator.DayNightControl.HubCounter.IsHubVisitedBy(UID);

        // Uses the same rule as AuthResurrect: the Hub only when the hub counter is alive, active
        // and already visited by this player, otherwise Outside.
        if (isHubActive && isHubVisited)
            AuthChangeEnvironment(PlayerEnv.Hub);
        else
            AuthChangeEnvironment(PlayerEnv.Outside);
    }

    private void ResurrectCmdHandler(ResurrectCmd cmd)
    {
        // A command for a player who is not dead only logs a warning.
        if (!Data.Dead)
        {
            Debug.LogWarningFormat("Unable to ressurect player with UID {0} not dead", UID);
            return;
        }

        // A resurrector UID equal to this player's own UID means self-resurrection, which respawns
        // at the start point.
        var resByHimself = cmd.ResurrectorUID == UID;

        JobMaker.StartCoroutine(ResurrectCoroutine(resByHimself, cmd.IsAfterRevive, cmd.Force));
    }

	private IEnumerator ResurrectCoroutine(bool resByHimself, bool afterRevive, bool force)
    {
        // Self-resurrection covers the move with a black screen: it opens, waits 0.25 seconds,
        // then teleports to the respawn point.
        if (resByHimself)
        {
            Windows.OpenOrQueueWindow(WindowType.BlackScreen);
            yield return new WaitForSeconds(0.25f);
            AuthMoveToRespawnPoint();
        }
        else if (!(States.CurrentState is PlayerStateController.NearDeathState) && !force)
        {
            yield break;
        }

        AuthResurrect(afterRevive);

        if (resByHimself)
        {
            // Only self-resurrection resets progress, and AuthResetPlayerProgress skips that in EZ
            // mode.
            AuthResetPlayerProgress();
        }

        // The black screen closes 1.25 seconds after resurrection, 1.5 seconds after it opened.
        yield return new WaitForSeconds(1.25f);
        if (resByHimself)
            { Windows.CloseOrQueueWindow(WindowType.BlackScreen); }
    }

    protected override IEnumerator DroppingAfterDeath(List<Item> items, Vector3 dropPosition)
    {
        // Items are dropped by the base coroutine first; buildings are reset, the death window
        // opens and analytics record the death only afterwards.
        yield return base.DroppingAfterDeath(items, dropPosition);
        Buildings.AuthReset();
        Windows.OpenOrQueueWindow(WindowType.DeathWindow);
		MainAnalytic.PlayerDied(this);
    }

    private void AuthResetPlayerProgress()
	{
		// No reset in EZ mode or without authority; otherwise everything is cleared through
		// HardEffectsReset.
		if (Locator.GameInfo.GameMode == GameMode.EZ || !HasAuthority)
		{
			return;
		}

		HardEffectsReset();
	}

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        if (HasAuthority)
        {
			// The lie pose requested by AuthMoveToRespawnPoint for a tile that was not loaded yet
			// is applied once, when the player is enabled again.
			if (m_ShoudSetLieOnEnable)
			{
				Control.AuthSetLie();
				m_ShoudSetLieOnEnable = false;
			}
            Control.ResetFallVelocity();
            // Clears the Attack blockers on movement and attacking, so a player disabled
            // mid-attack is not left frozen.
            Control.AuthSetCanMove(MoveBlocker.Attack, true);
            Control.AuthSetCanAttack(AttackBlocker.Attack, true);
        }
    }

    private void ItemRoastedRpcHandler(ItemRoastedRpc rpc)
    {
        ItemRoasted(rpc.Item);
    }

    private void ItemRoastedCmdHandler(ItemRoastedCmd cmd)
    {
        SendRpc(new ItemRoastedRpc { Item = cmd.Item }, true);
    }

    /// <summary>
    /// Inventory commands that reach the player are retargeted to the inventory's UID and sent
    /// again.
    /// </summary>
    private void RouteInvCommand<T>(T cmd) where T : CmdMsgBase
	{
		cmd.Receiver = (uint)Inventory.UID;
		SendCommand(cmd);
	}

    protected override void PostSerialize()
    {
        base.PostSerialize();
        // Effect visuals follow the data after each serialize and deserialize, so every copy shows
        // the same effects.
        UpdateEffects();
    }

	protected override void PostDeserialize()
    {
		base.PostDeserialize();
		UpdateEffects();

		// Remote copies raise the environment event only when the synced value differs from the
		// last one seen.
		if (m_LastEnvironment != Data.Environment)
		{
			OnPlayerEnvironmentChange(m_LastEnvironment, Data.Environment);
			m_LastEnvironment = Data.Environment;
		}

		UpdateShinyShardView();
	}


	public void AuthChangeEnvironment(PlayerEnv environment)
	{
		if (!HasAuthority)
		{
			Debug.LogError("Can't change environment without authority");
			return;
		}

		// The authoritative side raises the event on every call, even when the environment does
		// not change.
		Data.Environment = environment;
		SetDirty("ChangeEnvironment");
		OnPlayerEnvironmentChange(m_LastEnvironment, Data.Environment);
		m_LastEnvironment = Data.Environment;
	}

    private void UpdateEffects()
    {
        // A Phantom or Smokeguy effect needs exactly one pooled PhantomEffect visual; it is popped
        // when the effect appears and pushed back when it goes.
        VisualEffect phantomEffect = m_VisualEffects.FirstOrDefault(v => v.id == "PhantomEffect");
        Effect phantomEffectData = Data.Effects.FirstOrDefault(e => e.Id == "Phantom" || e.Id == "Smokeguy");
        if (phantomEffectData != null && phantomEffect == null)
        {
            VisualEffect effect = Pool.Pop<VisualEffect>("PhantomEffect");
            effect.transform.SetParent(transform, false);
            m_VisualEffects.Add(effect);
        }
        else if (phantomEffectData == null && phantomEffect != null)
        {
            m_VisualEffects.Remove(phantomEffect);
            Pool.Push(phantomEffect);
        }

		// Only the authoritative player gets the cocktail vignette; it fades in when an effect id
		// containing the cocktail name is present and fades out when none is.
		if (HasAuthority)
		{
			Effect danielEffect = Data.Effects.FirstOrDefault(e => e.Id.Contains("DanielCocktail"));
			if (danielEffect != null && !DanielCocktailVignette.enabled)
			{
				// A running fade or pulse is stopped first, so two coroutines never drive the
				// vignette at the same time.
				if (m_DanielVigneteCoroutine != null)
				{
					JobMaker.jobMaker.StopCoroutine(m_DanielVigneteCoroutine);
				}
				m_DanielVigneteCoroutine = SetDanielVignetteCoroutine(true);
				JobMaker.jobMaker.StartCoroutine(m_DanielVigneteCoroutine);
			}
			else if (danielEffect == null && DanielCocktailVignette.enabled)
			{
				if (m_DanielVigneteCoroutine != null)
				{
					JobMaker.jobMaker.StopCoroutine(m_DanielVigneteCoroutine);
				}
				m_DanielVigneteCoroutine = SetDanielVignetteCoroutine(false);
				JobMaker.jobMaker.StartCoroutine(m_DanielVigneteCoroutine);
			}
		}
	}

	private IEnumerator m_DanielVigneteCoroutine = null;
	private IEnumerator SetDanielVignetteCoroutine(bool show)
	{
		// Fades darkness and sharpness from their current values to 36 and 29 when showing, or to
		// 0 when hiding, and moves the center to the middle of the screen. The vignette is enabled
		// before fading in and disabled after fading out.
		float time = 0;
		float curDark = DanielCocktailVignette.Darkness;
		float curSharp = DanielCocktailVignette.Sharpness;
		Vector2 curCenter = DanielCocktailVignette.Center;

		float targetDark = show ? 36 : 0;
		float targetSharp = show ? 29 : 0;
		Vector2 targetCenter = new Vector2(0.5f, 0.5f);

		if (show)
		{
			DanielCocktailVignette.enabled = true;
		}

		while (time < 1)
		{
			// Time grows by frame time and Lerp clamps t at 1, so the fade takes about one second
			// and its last frame lands on the target values.
			time += Time.deltaTime;
			DanielCocktailVignette.Sharpness = Mathf.Lerp(curSharp, targetSharp, time);
			DanielCocktailVignette.Darkness = Mathf.Lerp(curDark, targetDark, time);
			DanielCocktailVignette.Center = Vector2.Lerp(curCenter, targetCenter, time);
			yield return null;
		}

		if (!show)
		{
			DanielCocktailVignette.enabled = false;
		}

		if (!show)
		{
			yield break;
		}

		float pulseRange = 0;
		float speed = 0;
		float startedValue = DanielCocktailVignette.Darkness;
		float timer = 0;

		// After fading in it pulses until stopped: PingPong over a range of 4 scaled by 4 takes
		// darkness from 36 down to 20 and back, for example 28 at a PingPong value of 2.
		pulseRange = 4;
		speed = 3;
		while (true)
		{
			timer += Time.deltaTime;
			DanielCocktailVignette.Darkness = startedValue - pulseRange * Mathf.PingPong(timer * speed, pulseRange);
			yield return null;
		}
	}

	/// <summary>
	/// Movement and look direction are rotated by the camera matrix and the camera yaw is added to
	/// both angles, so input is relative to the view.
	/// </summary>
	public void AuthUpdateControls()
	{
		var move = Control.MoveDirection;
		var rotation = Control.RotateAngle;
		var moveAngle = Control.MoveAngle;
		if (CameraMovement.instance != null)
		{
			move = CameraMovement.instance.rotationMatrix * move;
			Control.LookDirection = CameraMovement.instance.rotationMatrix * Control.LookDirection;
			rotation += CameraMovement.instance.Rotation;
			moveAngle += CameraMovement.instance.Rotation;
		}

		float speed = Control.AuthMove(move, Control.MoveIntensity);

		if (HasAuthority && Control.IsGrounded)
		{
			var mobilityExp = Experience.Get(ExperienceType.Mobility);
			// Mobility experience grows by frame time times the speed returned by AuthMove, only
			// while grounded: at speed 4 that is 4 points per second.
			mobilityExp.Value = mobilityExp.Value + Time.deltaTime * speed;
		}

		// While locked on a target, facing is taken from the lock direction instead of input.
		if (TargetLockController.LockedOn)
			rotation = Quaternion.LookRotation(TargetLockController.LockDirection).eulerAngles.y;
		
		Control.AuthRotate(rotation, moveAngle);
	}

    /// <summary>
    /// Each stat accessor calls GetStat on every read and caches nothing.
    /// </summary>
    public Stat skillLearning { get { return GetStat(StatType.SkillLearning); } }



    public Stat satiety { get { return GetStat(StatType.Satiety); } }
    public Stat satietyMax { get { return GetStat(StatType.SatietyMax); } }
    public Stat stamina { get { return GetStat(StatType.Stamina); } }
    public Stat staminaMax { get { return GetStat(StatType.StaminaMax); } }
    public Stat warm { get { return GetStat(StatType.Warm); } }
    public Stat warmMax { get { return GetStat(StatType.WarmMax); } }

    public Stat slots { get { return GetStat(StatType.Slots); } }

    public Stat damageModifer { get { return GetStat(StatType.DamageModifier); } }

    public Stat targetLockDistance { get { return GetStat(StatType.TargetLockDistance); } }

	/// <summary>
	/// Set by AuthMoveToRespawnPoint and cleared by OnEnabledAndInitialized once the lie pose has
	/// been applied.
	/// </summary>
	private bool m_ShoudSetLieOnEnable;

	public Transform FXRoot { get { return m_FXRoot; } }
    public Light ShinyShard { get { return m_ShinyShard; } }

    public PlayerEnv Environment { get { return Data.Environment; } }

    public float CameraAngle { get { return Data.CameraAngle; } }

	public ParticleSystem breath { get; private set; }

    public void Input_OnRotateLeft()
	{
		// Each turn changes the synced camera angle by 90 degrees, for example 0 to -90, and
		// listeners get the new value.
		Data.CameraAngle -= 90;
		SetDirty(null);
		CameraAngleChanged(Data.CameraAngle);
	}

	public void Input_OnRotateRight()
    {
		Data.CameraAngle += 90;
		SetDirty(null);
		CameraAngleChanged(Data.CameraAngle);
    }

    public event Action<IUsable> ActivateUsableChanged = (a) => { };

    private IUsable m_ActivateUsable;

    public IUsable ActiveUsable
    {
        get { return m_ActivateUsable; }
        set
        {
            // ActivateUsableChanged fires only when the reference actually changes.
            if (m_ActivateUsable == value)
            { return; }

            m_ActivateUsable = value;
            ActivateUsableChanged(value);
        }
    }

    /// <summary>
    /// Second usable target, used by Input_OnQuickAccept; setting it raises no event.
    /// </summary>
    private IUsable m_SecondActiveUsable;

    public IUsable SecondActiveUsable
    {
        get { return m_SecondActiveUsable; }
        set
        {
            if (m_SecondActiveUsable == value)
            { return; }

            m_SecondActiveUsable = value;
        }
    }

    public void Input_OnLeftActionDown()
    {
        // A left click uses an enabled usable target when there is one and attacks otherwise.
        if (ActiveUsable != null && ActiveUsable.IsEnabled)
        { Input_OnAccept(); }
        else
        { Control.Input_OnAttack(); }
    }

    public void Input_OnLeftActionHold()
    {
        // Holding the button charges an attack only when no enabled usable target is in front of
        // the player.
        if (ActiveUsable != null && ActiveUsable.IsEnabled)
        { return; }

        Control.LeftActionInput = true;
    }

    public void Input_OnAccept()
    {
        // Use is refused when the target is missing or disabled, or when the player is in a state
        // other than Normal or MedicalBed.
        if (ActiveUsable == null || !ActiveUsable.IsEnabled || !CanInteractWithEnvironment)
        { return; }

        ActiveUsable.Use(this);
    }

    private bool CanInteractWithEnvironment
    {
        get
        {
            // Interaction is allowed only in the Normal and MedicalBed states.
            return (PlayerStateController.StateCode)States.CurrentState == PlayerStateController.StateCode.Normal ||
				(PlayerStateController.StateCode)States.CurrentState == PlayerStateController.StateCode.MedicalBed;
        }
    }

    public void Input_OnQuickAccept()
    {
        if (SecondActiveUsable == null || !SecondActiveUsable.IsEnabled || !CanInteractWithEnvironment)
        { return;  }

        SecondActiveUsable.Use(this);
    }

    /// <summary>
    /// Quick slot numbers are passed straight through as inventory slot indices.
    /// </summary>
    public void Input_OnQuickSlotActivated(int slotNum) { UseItem(slotNum); }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Target lock and suit placement run only on the authoritative copy.
        if (!HasAuthority)
            { return; }


        if (TargetLockController != null)
		{
			TargetLockController.Update(Time.deltaTime);
		}


        // Keeps the suit object pinned to the player's origin every frame.
        if (boarSuit != null)
            boarSuit.transform.localPosition = Vector3.zero;
    }

    protected override void AuthDie()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't die without authority!");
            return;
        }

        // Marks the player dead, zeroes health, syncs it and tells every copy through the
        // dead-change RPC before effects are reset.
        Data.Dead = true;
        Health.value = 0;
        SetDirty(null);
		SendRpc(new ObjModelDeadChange { Dead = true }, true);
		SoftEffectsReset();
        AuthFix(true);

		if (Control != null)
			(Control as PlayerControl).AuthDie();
		else
			Debug.LogError("Couldn't find player Control");

		// A player who dies inside a building has it closed so they don't stay in it.
		if (Buildings.InBuilding)
			Buildings.AuthCloseCurrentBuilding();

		// The player enters the near-death state with argument 10; ResurrectCoroutine checks for
		// that state when someone else revives.
		States.AuthSetNearDeathState(10);
    }

    public void AuthDropAfterDeath()
    {
        List<Item> itemsToDrop = new List<Item>();

        // The HumanMeatDropped effect, added right after, stops a second piece of meat from
        // dropping while the effect remains.
        if (!Data.HasEffect("HumanMeatDropped"))
            itemsToDrop.Add(new Item("HumanMeat", 1));

        // Everything in the inventory is taken out and dropped together with the meat.
        itemsToDrop.AddRange(Inventory.AuthPopAll());

        CmdAddEffect("HumanMeatDropped");

        Vector3 dropPosition = DropPosition;

        var punchEdgeDropper = GetComponent<HoleEdgeItemDropper>();
        // The dropper's edge position is used when a PunchSentinel effect is active or the dropper
        // reports an edge.
        if (Data.Effects.Any(x => x.BaseId == "PunchSentinel") || punchEdgeDropper.DropOnEdge)
            dropPosition = punchEdgeDropper.GetItemDropPosition();

        StartCoroutine(DroppingAfterDeath(itemsToDrop, dropPosition));
    }

	protected override void HandleDeadChangeEvent(ObjModelDeadChange rpc)
    {
        base.HandleDeadChangeEvent(rpc);
        if (rpc.Dead)
		{
			// The chat message names the local client's first player, whichever player died.
			StringExtention.ToChat(StringExtention.T("Message:PlayerDied", "[username]", (string)LocalClient.MyInfo.Players.FirstOrDefault()));
		}
    }

	private void UpdateTag()
    {
		tag = Dead ? "DeadPlayer" : "Player";
	}

	protected override void HandleDeadState(bool dead)
    {
		base.HandleDeadState(dead);
		// Breath particles stop on death and resume on revival, and the tag becomes DeadPlayer or
		// Player.
		if (breath != null)
		{
			if (dead)
			{
				breath.Stop();
			}
			else
			{
				breath.Play();
			}
		}
	    
		UpdateTag();
	}

	public void Drop(Item item)
    {
        // The default offset lifts the throw point 2.5 units above the player.
        Vector3 itemTall = 2 * Vector3.up;
        Drop(item, new Vector3(0.0f, itemTall.y + 0.5f));
    }

    public void Drop(Item item, Vector3 offset)
    {
        // The throw direction is the facing direction with up to 0.25 of random offset on x and z.
        Vector3 randomRight = transform.forward + new Vector3(Random.Range(-0.25f, 0.25f), 0, Random.Range(-0.25f, 0.25f));

        ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, item, offset, randomRight, this);
    }

    private float WarmDelta(Stat warm, float delta)
    {
        // Losses shrink by the ColdResistance percentage and gains are cut at the maximum:
        // resistance 30 turns -10 into -7, and at 95 of 100 a gain of 10 becomes 5.
        delta = delta < 0 ? delta * (1 - GetStat(StatType.ColdResistance).value / 100) : delta;

        if (warm.value + delta > warmMax.value)
            { delta = warmMax.value - warm.value; }

        return delta;
    }

    private float SatietyDelta(Stat satiety, float delta)
    {
        // Only gains are clamped, so satiety can't pass its maximum; at 90 of 100 a gain of 20
        // becomes 10.
        if (satiety.value + delta > satietyMax.value)
            { delta = satietyMax.value - satiety.value; }

        return delta;
    }

    protected override Effect AuthAddEffect(string effectId, bool dontStack = false)
    {
		switch (effectId)
		{
			case "Poisoning":
				// Poisoning and radiation only trigger a thought here, then go through the normal
				// effect path.
				MindSystem.Think("FirstPoison", this);
				break;

        case "Radiation":
            MindSystem.Think("Radiation", this);
            break;

        case "Bleeding":
        case "Stunning":
            // BleedingResistance is a percent chance to block bleeding and stunning: at 30, about
            // three of ten attempts show a notification and add nothing.
            if (Random.Range(0f, 100f) < GetStat(StatType.BleedingResistence).value)
            {
                SendRpc(new ActorShowNotificationRpc { NotificationText = "Effect:BleedingResistence" }, true);
                return null;
            }
            break;
        }

        // PoisonedWeapon is not stored as an effect; it becomes a make-hit entry with chance 100,
        // which ReceiveHitCmd removes after the next melee hit.
        if (effectId == "PoisonedWeapon")
        {
            var effect = new HitEffect { id = effectId, chance = 100 };
            Data.OwnMakeHitEffectsForTarget.Add(effect);
            SetDirty("Player.AddEffect");
            return null;
        }

		return base.AuthAddEffect(effectId, dontStack);
	}

	/// <summary>
	/// Renderers that were enabled when SetVisible hid the player; showing again re-enables only
	/// these.
	/// </summary>
	private List<Renderer> m_ActiveRenderers = new List<Renderer>();

    public void SetInvisible()
    {
		// Once the game end is reached the player can't be hidden anymore.
		if (gameEndReached)
		{
			return;
		}

		tag = "HidedPlayer";
        breath.Stop();
		
		// Visible skinned renderers are switched off, and ones already off are tagged
		// MustBeInvisible so they can be told apart from the ones hidden here.
		foreach (var part in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			if (!part.enabled)
			{
				part.tag = "MustBeInvisible";
				continue;
			}
			part.enabled = false;
		}
    }

    public void AuthSetKaban(bool active)
    {
        // Sends the suit RPC so every copy runs VisualSetKaban.
        SendRpc(new SuitRpc { Active = active }, true);
    }

    private void VisualSetKaban(bool active)
    {
        // The body renderers are hidden while the suit is on; the suit prefab is loaded from
        // Resources and its Animator takes over network animation.
        foreach (var part in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
        { part.enabled = !active;}

        if (active)
        {
            breath.Stop();
			var go = Resources.Load("Prefabs/Suits/BoarSuit") as GameObject;
            boarSuit = Instantiate(go, transform);
            boarSuit.transform.localPosition = Vector3.zero;
            boarSuit.transform.localRotation = Quaternion.identity;
            var animator = boarSuit.GetComponent<Animator>();
            GetComponent<NetAnimatorBehaviour>().SetCustomAnimator(animator);
        } else
        {
            breath.Play();
            Destroy(boarSuit);
            GetComponent<NetAnimatorBehaviour>().SetCustomAnimator(GetComponentInChildren<Animator>());
        }
		// The map marker is turned off while the suit is worn.
		GetComponent<MapObject>().enabled = !active;
	}

	public void SetVisible(bool value)
	{
		tag = value ? "Player" : "HidedPlayer";
		// Visible players use the CharacterController and hidden ones the BoxCollider, so exactly
		// one of them is enabled when both exist.
		var controller = GetComponentInChildren<CharacterController>();
		if (controller != null)
			controller.enabled = value;

		if (GetComponent<BoxCollider>() != null)
			GetComponent<BoxCollider>().enabled = !value;

		if (!value)
		{
			// Hiding takes a snapshot of the renderers that are enabled now; showing later
			// re-enables that same list, skipping destroyed ones.
			m_ActiveRenderers = GetComponentsInChildren<Renderer>().Where(s => s.enabled).ToList();
		}

		equipment.SetWeaponShown(value);
		foreach (var r in m_ActiveRenderers)
		{
			if (r != null)
			{
				r.enabled = value;
			}
		}
	}

	public void AuthMoveToRespawnPoint()
    {
        if (!HasAuthority)
            { return; }

		var position = Locator.ObjectCreator.World.GetPlayerStartPosition(this);
		// When the tile object under the start position does not exist yet, the player is flagged
		// to lie down once enabled again.
		if (Locator.ObjectCreator.Get(Locator.World.GetTileUID(TileTemplate.GetIndex(position))) == null)
		{
			m_ShoudSetLieOnEnable = true;
		}
		transform.position = position;
		SetDirty("Player.ReturnToStartTile");
		GetComponent<NetTransformBehaviour>().AuthUpdateTileCode();
		// After the move the player is snapped to the ground and the fall velocity is cleared, so
		// no fall from the old position carries over.
		Control.AuthTrySnapToGround();
		Control.ResetFallVelocity();
    }

    public bool ToggleGodeMode()
    {
        // God mode fixes health, warm, satiety and stamina together; the return value is the new
        // state.
        isGodMode = !isGodMode;
        Health.Fixed = isGodMode;
        warm.Fixed = isGodMode;
        satiety.Fixed = isGodMode;
        stamina.Fixed = isGodMode;
        return isGodMode;
    }

    public void SetGodMode(bool value)
    {
        // Toggles only when the wanted state differs, since ToggleGodeMode flips every stat.
        if (isGodMode == value)
            return;
        ToggleGodeMode();
    }

	public void AuthRegen(bool isAfterRevive = false)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't restore player without authority!");
            return;
        }

        if (isAfterRevive)
        {
            // Revival by another player restores 24 percent of maximum health, so 200 maximum
            // health gives 48, and sets warm, satiety and stamina to 24. A full restore gives
            // maximum health and 100 for the others.
            Health.value = HealthMax.value * 0.24f;
            warm.value = 24;
            satiety.value = 24;
            stamina.value = 24;
        }
        else
        {
            Health.value = HealthMax.value;
            warm.value = 100;
            satiety.value = 100;
            stamina.value = 100;
        }
    }

    public void UseRepairKit(RepairKitType type)
    {
        // Each kit type collects items into one list, and the final loop sets every non-null item
        // to its maximum health.
        List<Item> targetItems = new List<Item>();
        switch (type)
        {
            // Полный ремонт
            case RepairKitType.RepairAll:
                {
                    foreach (var item in equipment.GetAllItems())
                    {
                        targetItems.Add(item);
                    }
                    SendRpc(new ActorShowNotificationRpc { NotificationText = "Interface:RepairKit:All" }, true);
                }
                break;
            case RepairKitType.Teleporter:
                {
                    foreach (var item in equipment.GetAllItems())
                    {
                        if (item != null)
                        {
                            targetItems.Add(item);
                        }
						// Each equipped item below 5 health that gets repaired raises the MINT
						// counter by 1.
						if (item != null && item.health < 5 && HasAuthority)
						{
							SteamAchievements.UpdateCounter(AchievementType.MINT, 1, AchievementUpdateType.Increase);
						}
					}

                    foreach (var item in Inventory)
                    {
                        // Teleporter repair also covers the inventory except the teleporter item
                        // itself, and spoilable items become fully fresh.
                        if (item != null && item.id != "MultiRevTeleporter")
                        {
                            targetItems.Add(item);
                        }
                        if (item != null && item.ContainsTag(ItemTag.Spoilable))
                        {
                            item.Freshness = 100; 
                        }
                    }
                    Pool.Pop<VisualEffect>("TeleporterEffect").ParticlePlayLocal(gameObject);
                }
                break;
            // Починить оружие
            case RepairKitType.RepairWeapon:
                {
                    // Only the two weapon slots are repaired; empty slots add nulls, which the
                    // final loop skips.
                    targetItems.Add(equipment.FirstWeapon);
                    targetItems.Add(equipment.SecondWeapon);
                    SendRpc(new ActorShowNotificationRpc { NotificationText = "Interface:RepairKit:Weapon" }, true);
                }
                break;
        }
        foreach (var item in targetItems)
        {
            if (item != null)
                item.health = item.healthMax;
        }
    }

    public void CmdResurrectSelf()
    {
        // The player names itself as resurrector, so ResurrectCmdHandler takes the
        // self-resurrection path.
        CmdResurrect(UID);
    }

    public void CmdResurrect(UID resurrector, bool isAfterRevive = false)
    {
        SendCommand(new ResurrectCmd { ResurrectorUID = resurrector, IsAfterRevive = isAfterRevive });
    }

	/// <summary>
	/// The suit instance created by VisualSetKaban; OnUpdate keeps it at the player's origin.
	/// </summary>
	public GameObject boarSuit;
	
	public override void AuthResurrect(bool isAfterRevive = false)
    {
        // Living players are ignored; the base resurrection runs before the authority check.
        if (!Dead)
        { return; }

        base.AuthResurrect(isAfterRevive);

        if (!HasAuthority)
        {
            Debug.LogError("Can't ressurect without authority!");
            return;
        }

		// Regeneration follows the switch to the normal state, and the camera goes back to
		// following the player.
		States.CmdNormal();
        AuthRegen(isAfterRevive);

        CameraMovement.instance.targetNotPlayer = false;

        // A fresh respawn picks the environment by the hub rule; revival by another player keeps
        // the current one.
        if (!isAfterRevive)
        {
            bool isHubActive = Locator.DayNightControl.HubCounter.Alive && Locator.DayNightControl.HubCounter.Active;
            bool isHubVisited = Locator.DayNightControl.HubCounter.IsHubVisitedBy(UID);

            if (isHubActive && isHubVisited)
                AuthChangeEnvironment(PlayerEnv.Hub);
            else
                AuthChangeEnvironment(PlayerEnv.Outside);
            
        }
        SoftEffectsReset();

        // Only a fresh respawn hands out an energy bar, restarts the survived-days count at 1 and
        // raises the RESTART counter.
        if (!isAfterRevive)
        {
            Inventory.AuthAdd(new Item("EnergyBar", 1));
            AuthSetSurvivedDays(1);
			SteamAchievements.UpdateCounter(AchievementType.RESTART, 1, AchievementUpdateType.Increase);
        }

        // Need to recalculate detection radious before updating transform
        // via netTransform, because correct detection could depend on tileId
        // which is updated during netTransform sync
        var detection = GetStat(StatType.Detection);
        if (detection != null)
            CameraMovement.instance.DetectionChanged(detection);

        NetTransformBehaviour netTransform = GetComponent<NetTransformBehaviour>();
        if (netTransform == null)
            throw new NullReferenceException();

        // The transform is pushed raised by half the controller height, keeping the current yaw
        // only.
        netTransform.AuthForceUpdateTransform(
            new Vector3(transform.position.x, transform.position.y + Control.ControllerBounds.extents.y, transform.position.z),
            Quaternion.AngleAxis(transform.eulerAngles.y, Vector3.up));

		// The player always comes back lying down, and the edge dropper is told about the
		// resurrection.
		Control.AuthSetLie();
		GetComponent<HoleEdgeItemDropper>().OnResurrect();
	}

	public void UseItem(int slot)
    {
        Use(gameObject, slot);
    }

    public void UseItem()
    {
        // Uses whatever slot the inventory marks as active.
        Use(gameObject, Inventory.ActiveSlot);
    }

    public void SwapWeapons()
    {
        // Weapons can't be swapped while attacking is blocked or a strong attack is charging.
        if (!Control.CanAttack || Control.InStrongAttackCharge)
            return;
        equipment.AuthSwitchWeapon();
    }

    public void Use(GameObject target, int slotForUse)
    {
        // Nothing happens for a missing target, a dead player, an invalid or empty slot, or while
        // a strong attack is charging.
        if (target == null || Dead || !Inventory.HasSlot(slotForUse) || Inventory.GetItem(slotForUse) == null || Control.InStrongAttackCharge)
            { return; }

        var item = Inventory.GetItem(slotForUse);

        // The target's tag picks the behaviour: Player and HidedPlayer mean the player uses the
        // item on themselves, and the usable tags hand the item to the target object.
        switch (target.tag)
        {

            case "Player":
                {
                    // A RadCan used on oneself applies its hit effect, emits hit particles and
                    // takes one from the slot.
                    if (item.type == ItemType.Throwing && item.id == "RadCan")
                    {
                        this.CmdAddEffect(item.effectId + "Hit");
                        HitParticles.Emit(item.id, transform.position + transform.forward/2 + transform.up);
                        this.Inventory.AuthRemoveSingleSlot(slotForUse, 1);
                    }

                    if (item.type == ItemType.Consumable)
                    {
                        // The flare gun needs attacking allowed and clear space above: a sphere of
                        // radius 2 is cast 300 units up from just above the player, and any hit or
                        // a position below -100 shows an obstacle notice instead.
                        if (item.id == "FlareGun"){
                            if (Control.CanAttack)
                            {
                                int layermask = 43123461;
                                if (Physics.SphereCast( new Ray(transform.position + (Vector3.up/10), Vector3.up), 2, 300, layermask) || transform.position.y < -100)
                                {
                                    SendRpc(new ActorShowNotificationRpc{ NotificationText = "Interface:FlareGunObstacle" }, true);
                                } else {
                                    StartCoroutine(Control.SetFlareGunning(item));
                                    this.Inventory.AuthRemoveSingleSlot(slotForUse, 1);
                                    StringExtention.ToChat("Interface:Chat:FlareGun".T());
                                }
                            }
                            
                        }
                        else
                        {
                            // A normal consumable applies all its effects, plays the eating sound
                            // and animation, and removes one unit from the slot.
                            if (item.id.Contains("HumanMeat") && HasAuthority)
                            {
                                SteamAchievements.UpdateCounter(AchievementType.MEATHUMAN, 1, AchievementUpdateType.Increase);
                            }

                            NewTutorial.AuthNotifyEvent(new TutorialEvent(NetObjects.TutorialEventType.Consume, item.id));
                            foreach (var eff in item.GetEffects())
                                CmdAddEffect(eff);
                            Sound.CmdPlay(SoundType.Eat, 10);
                            if (item.id == "DanielCocktail")
                            {
                                Sound.CmdPlay("MinusO4ko", 10, true);
                            }
                            Control.AuthSetEating();
                            Inventory.AuthRemoveSingleSlot(slotForUse, 1);
                        }
                    }
                    else if (item.type == ItemType.Buildable)
                    {
                        Buildings.AuthBuildWithItem(item);
                    }

                    else if (item.eqSlot != -1 && Control.CanAttack)
                    {
                        // Equippable items swap with what is equipped in their type's slot; arrows
                        // have their own merge logic.
                        var equippedItem = equipment.GetItem(item.type, DoubleSlotType.None);
                        if (item.type == ItemType.Arrow)
                        {
                            EquipArrowsItem(equippedItem, item, slotForUse);
                        }
                        else
                        {
                            // The new item is taken out of its slot first, so the equipped item
                            // can go into that freed slot if it is the best one.
                            var savedItem = Inventory.AuthRemoveFullSlot(slotForUse);
                            var hasEmptySlot = equipment.HasEmptySlot(item.type);
                            // The swap goes ahead when a slot of that type is free, nothing is
                            // equipped, or the inventory has room for the old item; otherwise both
                            // go back where they were.
                            if (hasEmptySlot || equippedItem == null || Inventory.GetBestSlot(equippedItem) != -1)
                            {
                                if (equippedItem != null && !hasEmptySlot)
                                    Inventory.AuthPut(equipment.AuthPop(item.type, DoubleSlotType.None), Inventory.GetBestSlot(equippedItem));

                                equipment.AuthEquip(savedItem, DoubleSlotType.None);
                            }
                            else
                            {
                                Inventory.AuthPut(savedItem, slotForUse);
                                if(equippedItem != null)
                                    equipment.AuthEquip(equippedItem, DoubleSlotType.None);
                            }
                        }
                    }

                    else if (item.type == ItemType.Chargable)
                    {
                        // Chargeable items spend one health per use as a charge: at 3 the use
                        // leaves 2, and reaching 0 removes the item.
                        CmdAddEffect(item.effectId);

                        Sound.CmdPlay(SoundType.Save, 10);

                        item.health--;
                        if (item.health == 0)
                            Inventory.AuthRemoveSingleSlot(slotForUse, 1);
                    }
                    else
                    {

                        ActivatableItemComponent component;
                        // Composite items with an activatable component are toggled instead.
                        if (item.type == ItemType.Composite && item.TryGetComponent(out component))
                        {
                            component.Toggle();
                        }
                    }
                    // Every self-use in this branch notifies quests, whatever the item type.
                    QuestSystem.NotifyEvent(new QuestEvent.Use(item.id));
                }
                break;

            case "HidedPlayer":
                {
                    // The hidden variant handles only consumables and chargeables; the energy bar
                    // additionally completes a tutorial step.
                    if (item.type == ItemType.Consumable)
                    {
                        if (item.id.Contains("HumanMeat") && HasAuthority)
                        {
                            SteamAchievements.UpdateCounter(AchievementType.MEATHUMAN, 1, AchievementUpdateType.Increase);
                        }
                        if (item.id.Contains("EnergyBar") && HasAuthority)
                        {
                            Tutorial.EnergyBarStep.CmdComplete();
                        }

                        NewTutorial.AuthNotifyEvent(new TutorialEvent(NetObjects.TutorialEventType.Consume, item.id));

                        foreach (var eff in item.GetEffects())
                            CmdAddEffect(eff);
                        Sound.CmdPlay(SoundType.Eat, 10);
                        if (item.id == "DanielCocktail")
                        {
                            Sound.CmdPlay("MinusO4ko", 10, true);
                        }
                        Control.AuthSetEating();
                        Inventory.AuthRemoveSingleSlot(slotForUse, 1);
                    }
                    else if (item.type == ItemType.Chargable)
                    {
                        CmdAddEffect(item.effectId);

                        Sound.CmdPlay(SoundType.Save, 10);

                        item.health--;
                        if (item.health == 0)
                            Inventory.AuthRemoveSingleSlot(slotForUse, 1);
                    }
                    QuestSystem.NotifyEvent(new QuestEvent.Use(item.id));
                }
                break;

            case "QuestUsable":
            case "Usable":
                {
                    // Usable targets receive the item through their UsableCmdRpc component.
                    target.GetComponent<UsableCmdRpc>().UseWithItem(this, item);
                }
                break;
        }
        // Observers are notified after every use that passed the guard, even when nothing was
        // done.
        NotifyObservers();
    }

    private void EquipArrowsItem(Item equippedItem, Item activeItem, int slot)
    {
        // Same arrow type stacks up to the maximum: 15 equipped plus 10 with a maximum of 20 fills
        // to 20 and takes 5 from the slot, leaving 5 there.
        if (equippedItem != null && equippedItem.id == activeItem.id)
        {
            if (equippedItem.Count + activeItem.Count > activeItem.GetMaxAmount(this))
            {
                var toStay = activeItem.GetMaxAmount(this) - equippedItem.Count;
                equippedItem.Count = activeItem.GetMaxAmount(this);
                if (toStay > 0)
                {
                    Inventory.AuthRemoveSingleSlot(slot, toStay);
                }
            }
            else
            {
                equippedItem.Count += activeItem.Count;
                Inventory.AuthRemoveSingleSlot(slot, activeItem.Count);
            }
            equipment.AuthEquip(equippedItem, DoubleSlotType.None);
            return;
        }

        // A different arrow type takes the whole stack out, puts the old arrows, possibly null,
        // into that slot and equips the new ones.
        Inventory.AuthRemoveSingleSlot(slot, activeItem.Count);
        Inventory.AuthPut(equippedItem, slot);
        equipment.AuthEquip(activeItem, DoubleSlotType.None);
    }

    public virtual void ThrowCurrentActiveItem()
    {
        var inventory = Inventory;
        var active = inventory.Active;

        if (active == null)
            return;

        // Removes the item's drop count from the active slot and throws it from the left palm's
        // offset.
        active = inventory.AuthRemoveSingleSlot(inventory.ActiveSlot, active.dropCount);

        Drop(active, equipment.PalmLeft.position - transform.position);
    }

    protected override float GetDamage(bool isStrong, bool isHit = true)
    {
        // Non-melee calls return the range modifier as a fraction, so 150 gives 1.5.
        if (!isHit)
            return GetStat(StatType.RangeModifier).value / 100;

        // Melee damage is (base roll + weapon roll) times the modifier. Weapon 10 to 20 rolling
        // 15, DamageModifier 120 giving 1.2, a strong roll of 2.0 making it 2.4, and a base roll
        // of 3 give (3 + 15) * 2.4 = 43.2.
        float dmg = Random.Range(equipment.WeaponData.min, equipment.WeaponData.max);
        float dmgModifier = 1.0f;

        var damageModifer = GetStat(StatType.DamageModifier);
		if (damageModifer != null)
			dmgModifier = damageModifer.value / 100f;

		if (isStrong)
            dmgModifier *= Random.Range(MIN_STRONG_DAMAGE_MODIFER, MAX_STRONG_DAMAGE_MODIFER);

		// Without a DamageMin stat the damage is 0; without DamageModifier the modifier stays 1.
		if (GetStat(StatType.DamageMin) == null) return 0;
        float defMin = GetStat(StatType.DamageMin).value;
        float defMax = GetStat(StatType.DamageMax).value;

        return (Random.Range(defMin, defMax) + dmg) * dmgModifier;
    }

    private DebugLogLimiter<UID> m_TempEnemyLimiter = new DebugLogLimiter<UID>();
    /// <summary>
    /// Maps each enemy to the Time.time of the last hit given or taken; repeated hits overwrite the
    /// time, and LastEnemies prunes dead or destroyed entries before returning the map.
    /// </summary>
    private Dictionary<NetWeakReference<IObjectModel>, float> _lastEnemies = new Dictionary<NetWeakReference<IObjectModel>, float>();

    private void AddEnemy(UID enemy)
    {
        m_TempEnemyLimiter.Log(enemy, "Adding temporary player enemy " + enemy);
        _lastEnemies[new NetWeakReference<IObjectModel>(this, enemy)] = Time.time;
    }

    private float m_LastDeleteOldTime;

    /// <summary>
    /// Prunes dead enemies, and those destroyed here (a creature of a tile left behind), at most once
    /// per frame, since Time.time stays the same within a frame.
    /// </summary>
    private void DeleteOldLastEnemies()
    {
        if (m_LastDeleteOldTime == Time.time)
            return;

        m_LastDeleteOldTime = Time.time;

        foreach (var enemy in _lastEnemies.Keys.ToArray())
            if (enemy.AsReference() as Object == null || enemy.AsReference().Dead)
                _lastEnemies.Remove(enemy);
    }

    public override bool HitMissed
    {
        // Evasion is a percent chance: at 15, about 15 of 100 hits miss.
        get { return Random.Range(0f, 100f) < GetStat(StatType.Evasion).value; }
    }

    protected override void ReceiveGetHitRpc(ObjModelGetHitRpc rpc)
    {
        base.ReceiveGetHitRpc(rpc);
        // A miss shows a notification on every copy after the base handling.
        if (rpc.IsMiss)
        {
            SendRpc(new ActorShowNotificationRpc{ NotificationText = "Interface:Miss" }, true);
        }
    }

    protected override void ReceiveGetHitCmd(ObjModelGetHitCmd cmd)
    {
		if (HasWeaponToStongAttack)
		{
			var attacker = Locator.ObjectCreator.Get<IActor>(cmd.Attacker);
			if (attacker != null)
			{
				NewTutorial.AuthNotifyEvent(new TutorialEvent(NetObjects.TutorialEventType.Attacked, attacker.id));

			}
		}
        // The attacker is recorded before the miss check, so misses also count as contact.
        AddEnemy(cmd.Attacker);

        if (cmd.IsMiss)
            return;

		// Each landed hit costs the armor one durability.
		var armor = equipment.GetItem(ItemType.Armor, DoubleSlotType.None);
        if (armor != null)
        {
            armor.health--;
            SetDirty("Armor durability changed");
        }

        // Defence experience and the SecondBreath stamina gain use the damage before armor
        // reduction.
        var defenceExp = Experience.Get(ExperienceType.Defence);
        defenceExp.Value += cmd.Damage;

        CameraMovement.instance.CameraShake.Shake(0.11f, 0.3f);

		GetStat(StatType.Stamina).value += GetStat(StatType.SecondBreath).AsPercentage * cmd.Damage;

        // Armor is a percent reduction clamped at zero: 25 turns 10 damage into 7.5, and 100 or
        // more blocks it fully.
        cmd.Damage *= Mathf.Max(0, 1 - GetStat(StatType.Armor).value / 100);
        base.ReceiveGetHitCmd(cmd);
    }

    public IEnumerable<KeyValuePair<NetWeakReference<IObjectModel>, float>> LastEnemies
    {
        get
        {
            DeleteOldLastEnemies();
            return _lastEnemies;
        }
    }

    /// <summary>
    /// The hit is sent to the target first; durability, experience and enemy tracking follow
    /// locally.
    /// </summary>
    protected override void ReceiveHitCmd(ObjModelHitCmd cmd)
    {
		if (HasWeaponToStongAttack)
		{
			var defender = Locator.ObjectCreator.Get<IActor>(cmd.HitReceiver);
			if (defender != null)
			{
				NewTutorial.AuthNotifyEvent(new TutorialEvent(NetObjects.TutorialEventType.Attacking, defender.id));
			}
		}

        var tool = equipment.EquippedWeapon;
       SendGetHitCmd(cmd, tool != null ? tool.id : "", OwnMakeHitEffects);

		// An empty-handed hit on an actor triggers a thought; with a weapon, a strong hit costs
		// the weapon's hitDbCost and any other hit costs 1.
		if (tool == null)
		{
			if (Locator.ObjectCreator.Get<IActor>(cmd.HitReceiver) != null)
			{
				MindSystem.Think("Onepunchman", this);
			}
		}
		else
		{
			var weapon = Weapon.Info(tool.id);
			tool.health -= weapon == null || !cmd.Strong ? 1 : weapon.hitDbCost;
		}

        // This damage feeds only experience and the dummy notification, from a separate roll with
        // the crit factor.
        float dmg = GetDamage(cmd.Strong) * GetCrit(cmd.Point, cmd.HitReceiver);
       
        var baseResource = Locator.ObjectCreator.Get<IBaseResource>(cmd.HitReceiver);
        if (baseResource != null)
        {
            // Hitting a resource gives economics experience only when its extraction factor for
            // this player is above zero; other targets give attack experience and become enemies.
            if (baseResource.GetExtractionFactor(UID) > 0)
            {
                var economicsExp = Experience.Get(ExperienceType.Economics);
                economicsExp.Value += dmg;
            }
        }
        else
        {
            // A training dummy shows the damage with two decimals, such as 12.50.
            if (Locator.ObjectCreator.Get<Dummy>(cmd.HitReceiver) != null)
                SendRpc(new ActorShowNotificationRpc { NotificationText = "Dialog:S12HomeSweetHome:HitExp".T().Replace("[exp]", dmg.ToString("F2")) }, true);

            AddEnemy(cmd.HitReceiver);

            var attackExp = Experience.Get(ExperienceType.Attack);
            attackExp.Value += dmg;
        }

        // A poisoned weapon lasts for one hit: its make-hit entry is removed and synced.
        if (Data.OwnMakeHitEffectsForTarget.RemoveAll(e => e.id == "PoisonedWeapon") > 0)
        {
            SetDirty("Player.ReceiveHitCmd");
        }
    }

	protected override void ReceiveThrowHitCmd(ObjModelThrowHitCmd cmd)
    {
        // The target counts as an enemy before the base throw handling runs.
        AddEnemy(cmd.HitReceiver);

        base.ReceiveThrowHitCmd(cmd);

        var effects = new List<string>();

        // With the BowMaster skill, arrow hits add the BowMaster effect to the target through a
        // separate command.
        if (Skills.Learned("BowMaster") && cmd.ItemId.Contains("Arrow"))
        {
            SendCommand(new ActorAddEffectCmd
            {
                Receiver = (uint)cmd.HitReceiver,
                EffectId = "BowMaster"
            });
            effects.Add("BowMaster");
        }

        // Throw damage uses no strong roll and feeds attack experience only for non-resource
        // targets.
        float dmg = GetCrit(cmd.Point, cmd.HitReceiver) * GetDamage(false);
        
        var baseResource = Locator.ObjectCreator.Get<IBaseResource>(cmd.HitReceiver);
        var actor = Locator.ObjectCreator.Get<IActor>(cmd.HitReceiver);
        if (baseResource == null)
        {
            var attackExp = Experience.Get(ExperienceType.Attack);
            attackExp.Value += dmg;
        }

        if (actor != null)
        {
            CameraMovement.instance.CameraShake.Shake(0.07f, 0.3f);
        }

        // The item's hit effect id counts only if the effect storage knows it.
        var hitEffectId = new Item(cmd.ItemId, 1).hitEffectId;
        if (Locator.EffectStorage.Has(hitEffectId))
            effects.Add(hitEffectId);

        SetDirty("Player.ReceiveThrowHitCmd");
    }

    private bool CanEquipOrAddToInventory(Item item, Player player)
    {
        // True when the whole item fits in the inventory, it can be equipped, or a partial stack
        // of the same id exists.
        return player.Inventory.CanFitAll(item) || player.equipment.CanEquip(item) || player.Inventory.GetIncompleteSlot(item.id) != -1;
    }

    public void Pickup(UID itemModelUid, Item item)
    {
        // The fake pickup predicts the leftover without changing the inventory; when everything
        // fits the world object is hidden at once.
        var leftCount = AuthPickupFake(item);
        if (leftCount <= 0)
            (Locator.ObjectCreator.Get(itemModelUid)).gameObject.SetActive(false);

		// A copy is sent so the caller's item stays unchanged: 5 units with 2 predicted left
		// request 3.
		item = item.CopyItem();
		item.Count -= leftCount;

        SendCommand(new PickupItemRequestCmd
        {
            Receiver = (uint)itemModelUid,
            Item = item,
            Sender = UID
        });
    }

    public int AuthPickup(Item item)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cannot pickup item without authority!");
            return 0;
        }

        // Environment placeholders become real items: fake berries become one berry, and ammo
        // pickups become a full stack of their ammo type.
        if (item.id.Contains("BerriesFake"))
        {
            item = new Item("Berries", 1);
        }

        else if (item.id.Contains("RevolverAmmoEnvironment"))
        {
            item = new Item("RevolverAmmo", item.GetMaxAmount(this));
        }

        else if (item.id.Contains("ShotgunAmmoEnvironment"))
        {
            item = new Item("ShotgunAmmo", item.GetMaxAmount(this));
        }

        bool done = true;
        bool equipped = true;
        var leftCount = 0;

		if (item.type == ItemType.Quest)
		{
            // Quest items go to the quest system and count as fully taken.
            Locator.QuestSystem.AddQuestItem(item);
            ItemPickUped(item);
        }
		else
		{
            // AuthAdd returns what did not fit: adding 5 with room for 3 returns 2, so the pickup
            // counts as done but not complete.
            leftCount = Inventory.AuthAdd(item);
            done = leftCount != item.Count;
            equipped = leftCount == 0;
            ItemPickUped(new Item(item.id, item.Count - leftCount));
        }
		
		if (done)
        {
            Control.AuthTakeAction();
            PickupMind(item.id);
            QuestSystem.NotifyEvent(new QuestEvent.PickUp(item.id));
        }

        // A fully added equippable item is equipped from the inventory; when it didn't all fit but
        // can be equipped, it is equipped directly and nothing counts as left.
        if (equipped)
        {
            if (equipment.CanEquip(item))
            {
                equipment.AuthEquipFromInventoryById(item.id);
            }
        }
        else if (equipment.CanEquip(item))
        {
            equipment.AuthEquip(item, DoubleSlotType.None);
            leftCount = 0;
            ItemPickUped(item);
        }
        else
        {
            // Listeners get null when the rest neither fit nor could be equipped.
            ItemPickUped(null);
        }

        return leftCount;
    }

    public int AuthPickupFake(Item item)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cannot pickup item without authority!");
            return 0;
        }

        if (item.id.Contains("BerriesFake"))
        {
            item = new Item("Berries", 1);
        }
        else if (item.id.Contains("RevolverAmmoEnvironment"))
        {
            item = new Item("RevolverAmmo", item.GetMaxAmount(this));
        }
        else if (item.id.Contains("ShotgunAmmoEnvironment"))
        {
            item = new Item("ShotgunAmmo", item.GetMaxAmount(this));
        }

        var leftCount = 0;

		if (item.type == ItemType.Quest)
        {
            ItemPickUped(item);
        }
        else
        {
			// The inventory is only asked what would be left; an equippable item counts as fully
			// taken.
			leftCount = Inventory.CalcItemCountAfterAdd(item);
			if (leftCount != 0 && equipment.CanEquip(item))
				leftCount = 0;

			// Listeners and the pickup action see only the amount that would be taken, or null
			// when that is zero.
			var realItem = new Item(item.id, item.Count - leftCount);
        	ItemPickUped(realItem.Count > 0 ? realItem : null);

        	if (realItem.Count > 0)
        	{
            	Control.AuthTakeAction();
            	PickupMind(item.id);
        	}
		}
        return leftCount;
    }

    /// <summary>
    /// Same placeholder mapping, adding and equipping as AuthPickup, but without pickup events, the
    /// action animation or thoughts; the response handler uses it.
    /// </summary>
    public int AuthPickupSilent(Item item)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cannot pickup item without authority!");
            return 0;
        }

        if (item.id.Contains("BerriesFake"))
        {
            item = new Item("Berries", 1);
        }
        else if (item.id.Contains("RevolverAmmoEnvironment"))
        {
            item = new Item("RevolverAmmo", item.GetMaxAmount(this));
        }
        else if (item.id.Contains("ShotgunAmmoEnvironment"))
        {
            item = new Item("ShotgunAmmo", item.GetMaxAmount(this));
        }

        bool done = true;
        bool equipped = true;
        var leftCount = 0;

        if (item.type == ItemType.Quest)
        {
            Locator.QuestSystem.AddQuestItem(item);
        }
        else
        {
            leftCount = Inventory.AuthAdd(item);
            done = leftCount != item.Count;
            equipped = leftCount == 0;
        }

        if (done)
        {
            QuestSystem.NotifyEvent(new QuestEvent.PickUp(item.id));
        }

        if (equipped)
        {
            if (equipment.CanEquip(item))
            {
                equipment.AuthEquipFromInventoryById(item.id);
            }
        }
        else if (equipment.CanEquip(item))
        {
            equipment.AuthEquip(item, DoubleSlotType.None);
            leftCount = 0;
        }

        return leftCount;
    }

    public void AuthRevertPickup(Item item)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Cannot revert pickup item without authority!");
            return;
        }

        // The inventory removal comes first, and any amount it could not remove is looked for in
        // equipment instead.
        int leftInInventory = 0;
        if (item.type == ItemType.Quest)
        {
            Locator.QuestSystem.RemoveQuestItem(item.id);
        }
        else
        {
            leftInInventory = Inventory.AuthRemove(item.id, item.Count);
        }

        if (leftInInventory != 0)
        {
            // Either double slot may be empty for this type.
            if (equipment.GetItem(item.type, DoubleSlotType.First)?.id == item.id)
                equipment.AuthPop(item.type, DoubleSlotType.First);
            else if (equipment.GetItem(item.type, DoubleSlotType.Second)?.id == item.id)
                equipment.AuthPop(item.type, DoubleSlotType.Second);
        }
    }

    private void PickupResponseCmdHandler(PickupItemResponseCmd cmd)
    {
        // The response's item is added for real, and whatever does not fit is dropped at the
        // player's feet.
        if (cmd.Item != null)
        {
            var left = AuthPickupSilent(cmd.Item);
            if (left > 0)
            {
				var item = cmd.Item.CopyItem();
				item.Count = left;
				Drop(item);
            }
        }

        // The world item's visibility is set from the response, which can show it again when the
        // prediction hid it.
        var itemModel = Locator.ObjectCreator.Get<IItemModel>(cmd.ItemModelUID);
        if (itemModel != null)
            itemModel.gameObject.SetActive(cmd.ItemModelVisible);
    }

    private void PickupMind(string itemId)
    {
		// Each listed item id triggers its own thought, and ids ending in Meat share one.
		switch (itemId)
		{
			case "Generator":
				MindSystem.Think("GeneratorFind", this);
				break;

			case "Mushrooms":
				MindSystem.Think("PickUpMushrooms", this);
				break;

			case "CannedFood":
				MindSystem.Think("PickUpCannedFood", this);
				break;

			case "Plantain":
				MindSystem.Think("PickUpPlantain", this);
				break;

			case "Bone":
				MindSystem.Think("PickUpBone", this);
				break;

			case "MushroomsBlue":
				MindSystem.Think("PickUpBlueMushrooms", this);
				break;

			case "Lighter":
				MindSystem.Think("PickUpLighter", this);
				break;

			case "DanielCocktail":
				MindSystem.Think("Mind:Kennicott:DarkMatter", this);
				break;

			case "KennicottKeyCard":
				MindSystem.Think("Mind:Kennicott:KeyFound", this);
				break;
			default:
				if (itemId.EndsWith("Meat"))
				{
					MindSystem.Think("PickUpMeat", this);
				}
				break;
		}

		// Fake berries are matched by substring after the switch, since their ids match none of
		// its cases.
		if (itemId.Contains("BerriesFake"))
		{
			MindSystem.Think("PickUpBerries", this);
		}
	}

    private void OnVitalStatChange(Stat stat)
    {
        // Only the authoritative living player tracks vital stats.
        if (!HasAuthority || Dead)
            { return; }

        diesReason[stat.type.ToString()] = stat.value <= 0;

        // DieProcess starts when any tracked stat is at or below zero and finishes once all are
        // above; the dying flag keeps each from repeating.
        if (diesReason.ContainsValue(true) && !dying)
        {
            AuthAddEffect("DieProcess");
            dying = true;
        }
        else if (!diesReason.ContainsValue(true) && dying)
        {
            AuthFinishEffect("DieProcess");
            dying = false;
        }
    }

    public void AddObserver(IObserver observer)
    {
        observers.Add(observer);
    }

    public void RemoveObserver(IObserver observer)
    {
        observers.Remove(observer);
    }

    /// <summary>
    /// Observers are called in the order they were added; Use calls this after every accepted use.
    /// </summary>
    public void NotifyObservers()
    {
        foreach (IObserver observer in observers)
        {
            observer.UpdateObserver();
        }
    }

    private void OnSkillLearnedWithAuthority(Skill skill)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Can't add skill without authority!");
            return;
        }

        var skillName = skill.id;
        var skillBonus = skill.bonus;

        // The skill's bonus type decides how it takes effect: as an effect, a chat notice, an aura
        // sized by the Detection stat, or a hit effect.
        switch (skillBonus)
        {
            case BonusType.Effect:
                CmdAddEffect(skillName);
                break;
            case BonusType.Ability:
                StringExtention.ToChat("Message:NewAbility".T() + ": " + ("Ability:" + skillName).T().ToUpper());
                break;
            case BonusType.CreatureAura:
                AuraHolder.AuthAddAura(skillName, GetStat(StatType.Detection).value, AuraTarget.Creature);
                break;
            case BonusType.PlayerAura:
                AuraHolder.AuthAddAura(skillName, GetStat(StatType.Detection).value, AuraTarget.Player);
                break;
            case BonusType.WhenMakeHit:
                // Checks the make-hit list for a make-hit skill, so an existing entry there gets
                // its chance raised instead of a new make-hit effect being added.
                var effs = Data.OwnMakeHitEffectsForTarget.Where(e => e.id == skill.id);
                // Each level of a make-hit skill adds 4 percent chance: the first level adds an
                // entry at 4, and the third raises it to 12.
                if (effs.Any())
                {
                    foreach (var e in effs)
                    {
                        e.chance += 4;
                    }
                }
                else
                {
                    var hitEffect = new HitEffect { id = skill.id, chance = 4 };
                    AuthAddOwnMakeHitEffect(hitEffect, HitEffectTarget.Target);
                    SetDirty("Player.AddMakeHitSkill");
                }
                break;
            case BonusType.WhenGetHit:
                // A get-hit skill adds its entry once, with chance 100.
                if (!OwnGetHitEffects.Where(e => e.id == skill.id).Any())
                {
                    var hitEffect = new HitEffect { id = skill.id, chance = 100 };
                    AuthAddOwnGetHitEffect(hitEffect, HitEffectTarget.Self);
                    SetDirty("Player.AddGetHitSkill");
                }
                break;
        }

        // After the bonus, analytics get the skill level and quests a reach event.
        MainAnalytic.LearnedSkill(this, skill, Skills.SkillLevel(skill.id));
        QuestSystem.NotifyEvent(new QuestEvent.Reach(skill.id));
    }

    protected override void RestoreEffects()
    {
        base.RestoreEffects();
        // Equipment effects are re-applied, and a blizzard re-adds its effect.
        equipment.AuthUpdateEquipmentEffects();
		
        var weatherState = Locator.DayNightControl.WeatherController.CurrentWeather;
        if (weatherState == WeatherState.Blizzard)
        { AuthAddEffect("Blizzard"); }
    }

    /// <summary>
    /// Удаляет все эффекты. кроме скилов.
    /// </summary>
    public void SoftEffectsReset()
    {
        // Any effect that the skill system does not know is treated as a non-skill effect and
        // removed.
        var effectsToRemove = Effects.Where(x => SkillSystem.Instance.FindSkill(x.Id) == null);
        // The query is copied to an array first, since effects are removed while looping.
        foreach (Effect effect in effectsToRemove.ToArray())
        {
            effect.Finish();
            Data.RemoveEffect(effect);
        }

        // Stats are rebuilt from skill effects first, then base effects are restored and the
        // result is synced.
        RestoreStats();
        RestoreEffects();
        SetDirty("Remove all effects except skills");
    }

    private void RestoreSkills()
    {
        foreach (Effect skillEffect in FindSkillEffects())
        {
            // Each skill effect is rebuilt to the learned level: finished, added again, then
            // incremented level minus one times, so level 3 means one add and two increments.
            var skill = Skills.FirstOrDefault(a => a.Key == skillEffect.Id);

            // Skill effects with no learned level, or level 0, are left as they are.
            if (string.IsNullOrEmpty(skill.Key) || skill.Value == 0)
                continue;

            skillEffect.Finish();
            AuthEffectFinished(skillEffect);

            AuthAddEffect(skillEffect.Id);

            for (int i = 1; i < skill.Value; i++)
                Effects.FirstOrDefault(s => s.Id == skillEffect.Id).Increment();
        }
    }

    private void RestoreBackpack()
    {
        // Only acts before the inventory is initialized, by deferring the backpack fix to that
        // moment.
        if (Inventory.Initialized)
            { return; }

        var itemsEffect = Effects.FirstOrDefault(x => x.Id == "Backpack");
        var hasItemsSkill = Skills.Learned("Backpack");
        if (itemsEffect != null && hasItemsSkill && HasAuthority)
        {
            Inventory.OnInitialized += OnInitInventory;
        }
    }

    private void OnInitInventory()
    {
        // Unsubscribes itself so the fix runs once.
        Inventory.OnInitialized -= OnInitInventory;
        var sloots = slots.value;
        var toolLevel = Skills.SkillLevel("Backpack");
        var pouch = equipment.Tools.Any(t => t != null && t.id == "Pouch");
        // Expected slots are 8, plus the backpack skill level, plus 1 for an equipped pouch: level
        // 2 with a pouch gives 11.
        var actualValue = 8 + toolLevel + (pouch ? 1 : 0);
        if (sloots == actualValue)
            return;

        var itemsEffect = Effects.FirstOrDefault(e => e.Id == "Backpack");
        itemsEffect.Finish();
        AuthAddEffect("Backpack");
        for (int i = 1; i < toolLevel; i++)
            Effects.FirstOrDefault(e => e.Id == "Backpack").Increment();

        slots.value = actualValue;
    }

    /// <summary>
    /// Scratch map from skill effect id to level, refilled on each RestoreStats call.
    /// </summary>
    private Dictionary<string, int> skills = new Dictionary<string, int>();
    /// <summary>
    /// Skill effect levels are recorded and the effects removed, the stats are reset without them,
    /// and then each effect is added again once per recorded level.
    /// </summary>
    private void RestoreStats()
    {
        skills.Clear();
        var skillsEffects = FindSkillEffects();
        for (int i = 0; i < skillsEffects.Count; i++)
        {
            var eff = skillsEffects[i];

            var skillE = eff.Behaviours.FirstOrDefault(a => a is SkillEffect);
            // Effects without a SkillEffect behaviour are dropped from the list and left alone;
            // the index steps back so the next entry isn't skipped.
            if(skillE == null)
            {
                skillsEffects.Remove(eff);
                i--;
                continue;
            }

            skills.Add(eff.Id, (int)(skillE as SkillEffect).Level);

            eff.Finish();
            Data.RemoveEffect(eff);
        }


        ResetStats(satiety, warm, Health, GetStat(StatType.Detection));

        foreach (Effect effect in skillsEffects)
        {
            if (skills.ContainsKey(effect.Id))
            {
                for (int i = 0; i < skills[effect.Id]; i++)
                {
                    AuthAddEffect(effect.Id);
                }
            }
            else
            {
                AuthAddEffect(effect.Id);
            }
        }


        // The backpack slot count is checked and skill levels rebuilt after the stats are back.
        RestoreBackpack();
        RestoreSkills();
    }

    private List<Effect> FindSkillEffects()
    {
        return Effects.Where(x => SkillSystem.Instance.FindSkill(x.Id) != null).ToList();
    }

    public void HardEffectsReset()
    {
        // Full reset: effects, vital stats, auras, building progress, experience and skills are
        // cleared. Then one Mobility point and the Map, Build, Shelter and Workshop skills at
        // level 1 are granted.
        AuthResetEffects();
        ResetStats(Health, satiety, warm);
        AuraHolder.AuthResetAuras();
        Buildings.AuthResetProgress();
        Experience.AuthReset();
        Experience.AuthAddPoint(ExperienceType.Mobility);
        Skills.AuthReset();
        Skills.AuthAddSkill("Map", 1);
        Skills.AuthAddSkill("Build", 1);
        Skills.AuthAddSkill("Shelter", 1);
        Skills.AuthAddSkill("Workshop", 1);
        RestoreEffects();
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added does nothing in C#, so these lines also run for
        // copies that subscribed without authority.
        if (Locator != null && Locator.DayNightControl != null)
            Locator.DayNightControl.DayCounted -= OnDayCounted;
		PlayerCmdUsable.UsedAuthAfterTinkering -= OnUsedAfterTinkering;
		States.StateChanged -= OnPlayerStateChnaged;

		if (Locator != null && Locator.ObjectCreator != null)
		{
			if (Locator.ObjectCreator.MapController != null)
			{
				Locator.ObjectCreator.MapController.TilesOpened -= OnTilesOpened;
			}

			if (Locator.ObjectCreator.QuestSystem != null)
			{
				Locator.ObjectCreator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
				Locator.ObjectCreator.QuestSystem.OnQuestStateChange -= OnQuestStateChange;
			}
		}



		Players.Remove(this);

		// An exception stored in logExceptions is thrown only after all cleanup is done.
		if (logExceptions != null)
			throw logExceptions;
	}

    private void OnDayCounted(int a)
    {
		// Each counted day sets survived days to the stored count plus one.
		AuthSetSurvivedDays(Locator.DayNightControl.GetSurvivedDays(UID) + 1);
    }

    private void AuthSetSurvivedDays(int days)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to count survived day withoud Authority");
            return;
        }

        // The count goes through the day/night control, then listeners, sync and analytics follow.
        Locator.DayNightControl.SetSurvivedDaysCmd(UID, days);

        DaysSurvivedChanged(days);
        SetDirty("Days Survived");
        MainAnalytic.DayPassed(this);
    }

    private void OnUsedAfterTinkering(UID ressurector)
    {
        // Being used after tinkering resurrects the player as a revival by that user.
        CmdResurrect(ressurector, true);
    }

    private void OnPlayerStateChnaged(PlayerStateController.State from, PlayerStateController.State to)
    {
        // Others can interact with this player only while it is near death.
        PlayerCmdUsable.IsActive = (PlayerStateController.StateCode)States.CurrentState == PlayerStateController.StateCode.NearDeath;
    }

    public void AuthSetShinyShardEnabled(bool value)
    {
        if (!HasAuthority)
            { return; }

        // The shard light follows synced data: set and synced here, re-applied on every
        // deserialize.
        Data.ShinyShardOn = value;
        SetDirty("ShinyShardEnabled: " + value);
        UpdateShinyShardView();
    }

    private void UpdateShinyShardView()
    {
        ShinyShard.enabled = Data.ShinyShardOn;
    }
}
