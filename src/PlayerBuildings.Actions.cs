/*
 * Runs a player's building actions on the authoritative side: opening and closing a building
 * window, entering and leaving enterable buildings, and placing new buildings either directly or
 * through a timed construction. Opening arrives as a rollback command: Check validates the target,
 * LocalApply calls AuthOpenBuilding, and Revert closes it again. Construction runs
 * AuthStartBuildingProcess, then an object creation request, then a transaction on the new UID,
 * then the AuthBuildingProcess coroutine. AuthCancelBuildingProcess undoes the payment, the record
 * and the object. These steps share ActualBuilding, m_TransactionKey, m_HasPayedForCreation and
 * the current item fields, and each change to Data is followed by SetDirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NewNetMsg;

public partial class PlayerBuildings {
    private Player m_Player;
    public Player Player
    {
        // The Player component is looked up once and cached; GetComponent runs again only while
        // the cached field is still null.
        get { return m_Player ?? (m_Player = GetComponent<Player>()); }
    }

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check even when
    /// nobody subscribes. EnterToBuildingState passes the building id and a callback that ends the
    /// building state.
    /// </summary>
    public event Action<string, Action> EnterToBuildingState = (a, b) => { };
    public event Action<Item> BuildingPaid = a => { };
    public event Action<IBuilding, KeyValueStorage.UID> OnBuildingEnter = (a, b) => { };

    /// <summary>
    /// Created in OnInit and ticked from OnUpdate, so OnInit must run before the first OnUpdate.
    /// </summary>
    private PeriodicUpdater m_BuildingValidityChecker;

    /// <summary>
    /// Maps every id in the "Buildables" prefab group to its prefab. CanBuild and GetPrimaryCost
    /// index it directly, so an id outside that group throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, IBuildable> m_Prefabs;

    /// <summary>
    /// Set by AuthEnterToBuildingState and cleared only when the callback passed with
    /// EnterToBuildingState runs. AuthBuildDirect refuses to build while it is set.
    /// </summary>
    private bool m_IsInBuildingState;
    /// <summary>
    /// Records whether TryPayForCreation took the cost for the building under construction.
    /// AuthCancelBuildingProcess refunds only when it is set.
    /// </summary>
    private bool m_HasPayedForCreation;
    /// <summary>
    /// Key of the open transaction on the building under construction; zero means no transaction is
    /// open.
    /// </summary>
    private ushort m_TransactionKey;


    public class OpenBuildingRollbackCmd : RollbackCommand
    {
        public KeyValueStorage.UID BuildingUID;

        public override Transport.CustomMsgType MsgType
        {
            get { return Transport.CustomMsgType.OpenBuildingWindowRollback; }
        }

        public override void RemoteApply(bool success)
        {
        }

        /// <summary>
        /// Fails when the building object no longer exists, or when it is a "Shelter" whose owner
        /// is not the receiver.
        /// </summary>
        public override bool Check()
        {
            var building = Locator.ObjectCreator.Get<IBuilding>(BuildingUID);

            if (building == null)
            {
                return false;
            }

            if (building.id == "Shelter" && building.OwnerUID != Receiver)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports success even when the receiver is not a Player. AuthOpenBuilding may still
        /// return early without opening anything.
        /// </summary>
        public override bool LocalApply()
        {
            var player = GetReceiver<Player>();

            if (player != null)
            {
                player.Buildings.AuthOpenBuilding(BuildingUID);
            }

            return true;
        }

        public override void Revert()
        {
            var player = GetReceiver<Player>();

            if (player != null)
            {
                player.Buildings.AuthCloseCurrentBuilding();
            }
        }

        public override void Serialize(Transport.NetworkWriter writer)
        {
            base.Serialize(writer);

            // The UID is written after the base fields, and Deserialize reads it back in the same
            // order.
            writer.WritePackedUInt32((uint)BuildingUID);
        }

        public override void Deserialize(Transport.NetworkReader reader)
        {
            base.Deserialize(reader);

            BuildingUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        m_Prefabs = new Dictionary<string, IBuildable>();
        // Dictionary.Add throws on a duplicate key, so each id in the group must be distinct.
        foreach (var b in PrefabStorage.GetGroupIds("Buildables"))
        {
            m_Prefabs.Add(b, PrefabStorage.Get<IBuildable>(b));
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        m_BuildingValidityChecker.Update();
    }

    /// <summary>
    /// Marks the player as inside an enterable building. It records the UID, applies the building's
    /// effect and stores its id so AuthSetOutOfBuilding can finish it, then raises OnBuildingEnter,
    /// plays the sound and notifies the tutorial. A null building or invalid UID instead clears the
    /// state and returns the player to normal.
    /// </summary>
    public void AuthSetInBuilding(IBuilding building)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to operate player witout authority");
            return;
        }

        if (building == null || !building.UID.IsValid)
        {
            AuthSetOutOfBuilding();
            Player.States.CmdNormal();
            return;
        }

        Data.CurrentBuildingUID = building.UID;

        Player.CmdAddEffect(building.EffectId);
        Data.CurrenBuildingEffectId = building.EffectId;
        OnBuildingEnter.Invoke(building, Player.UID);

        SetDirty();

        // Эффект захода в здание, ходят все...
        building.Sound.CmdPlay(SoundType.BuildingInEffect, 10, false);
        Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.EnterBuilding, building.id));
    }

    /// <summary>
    /// Finishes the stored effect only when an id was stored, then clears the current UID. The
    /// window and the player state are left unchanged.
    /// </summary>
    public void AuthSetOutOfBuilding()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to operate player witout authority");
            return;
        }

        if (!string.IsNullOrEmpty(Data.CurrenBuildingEffectId))
        {
            Player.CmdFinishEffect(Data.CurrenBuildingEffectId);
            Data.CurrenBuildingEffectId = null;
        }

        Data.CurrentBuildingUID = KeyValueStorage.UID.Invalid;
        SetDirty();
    }

    /// <summary>
    /// The command handler registered in OnInit turns this into AuthCloseCurrentBuilding on the
    /// authoritative side.
    /// </summary>
    public void CmdCloseCurrentBuilding()
    {
        SendCommand(new Transport.OpenOrCloseBuildingCmd { Action = Transport.PlayerBuildingAction.Close });
    }

    /// <summary>
    /// The guards run in order: authority, existing object, not already inside, lock, shelter
    /// ownership. When all pass, it records the UID, adds the user, opens the window, switches
    /// player state and enters if enterable. It then subscribes to inventory slot changes, which
    /// AuthCloseCurrentBuilding removes again.
    /// </summary>
    private void AuthOpenBuilding(KeyValueStorage.UID buildingUID)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to open building on player without authority");
            return;
        }

        var building = Locator.ObjectCreator.Get<IBuilding>(buildingUID);

        if (building == null)
        {
            Debug.LogErrorFormat("Target Building {0} cannot be found", buildingUID);
            return;
        }

        if (InBuilding)
        {
            Debug.LogWarning("Already in building");
            return;
        }

        // A locked building opens only for its owner; everyone else is turned away silently.
        if (building.LockedForOrherPlayers && building.OwnerUID != Player.UID)
        {
            return;
        }

        if (building.id == "Shelter" && building.OwnerUID != UID)
        {
            Debug.LogWarning("This is not my shelter");
            return;
        }

        Data.CurrentBuildingUID = building.UID;
        SetDirty();

        building.CmdAddUser(UID);
        Player.Windows.SendCommand(new Transport.OpenWindowCmd { WindowType = building.WindowType, WindowOwner = building.UID });
        Player.States.AuthBuidling(transform.position, building.transform.position, building.IsEnterable);

        if (building.IsEnterable)
        {
            AuthSetInBuilding(building);
        }

        if (building.Inventory != null)
        {
            building.Inventory.SlotChanged += OnBuildingInventoryChanged;
        }
    }

    /// <summary>
    /// Reverses AuthOpenBuilding: removes the user, clears the UID, leaves the building if
    /// enterable, unsubscribes and closes the window. When the building object has vanished but the
    /// UID is still recorded, only the entered state is cleared. In both cases a living player goes
    /// back to the normal state.
    /// </summary>
    public void AuthCloseCurrentBuilding()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to close building on player without authority");
            return;
        }

        if (!InBuilding)
        {
            Debug.LogWarning("Already out of building");
            return;
        }

        var building = GetCurrentBuilding();

        if (building == null)
        {
            if (InBuilding)
            {
                AuthSetOutOfBuilding();
            }
            else
            {
                Debug.LogWarning("Target Building is null (Already closed)");
            }
        }
        else
        {
            building.CmdRemoveUser(UID);
            Data.CurrentBuildingUID = KeyValueStorage.UID.Invalid;
            SetDirty();

            if (building.IsEnterable)
            {
                AuthSetOutOfBuilding();
                Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.ExitBuilding, building?.id));
            }

            if (building.Inventory != null)
            {
                building.Inventory.SlotChanged -= OnBuildingInventoryChanged;
            }

            // The FetchQuestItemTaker window is left open when the building closes.
            if (building.WindowType != BrandNewUI.WindowType.FetchQuestItemTaker)
            {
                Player.Windows.SendCommand(new CloseWindowCmd { WindowType = building.WindowType, WindowOwner = building.UID });
            }
        }

        if (!Player.Dead)
        {
            Player.States.CmdNormal();
        }
    }

    /// <summary>
    /// Subscribed by AuthOpenBuilding. On any slot change it copies the building's whole inventory
    /// into the current building record; the slot index is not used.
    /// </summary>
    private void OnBuildingInventoryChanged(int slot)
    {
        if (!HasAuthority)
        {
            Debug.LogErrorFormat("Inventory change callback recieved, may be we are in building without authority");
            return;
        }

        var building = GetCurrentBuilding();

        if (building == null)
        {
            Debug.LogErrorFormat("Current building is null, may be player isn't in building now");
            return;
        }

        if (Data.CurrentBuildingData != null)
        {
            Data.CurrentBuildingData.Items = (BuildingItemsData)building.Inventory;
        }
    }

    /// <summary>
    /// Requires authority and the Normal player state. A non-unique id, or a unique id with no
    /// record yet, depends only on materials. A unique id that already has a record depends only on
    /// IsPacked. For example, a packed Shelter can be rebuilt without materials, and NeedPay then
    /// skips the cost as well.
    /// </summary>
    public bool CanBuild(string buildingId)
    {
        if (!HasAuthority)
        {
            return false;
        }

        if (Player.States.CurrentState != PlayerStateController.StateCode.Normal)
        {
            return false;
        }

        var hasMaterials = m_Prefabs[buildingId].CanPayBuildCost(Player);

        if (!IsUnique(buildingId))
        {
            return hasMaterials;
        }

        var unique = GetById(buildingId);

        if (unique == null)
        {
            return hasMaterials;
        }

        return unique.IsPacked; //all unique buildings are packed by default So only one instance of it exissts at any moment. You can only unpack it
    }

    /// <summary>
    /// Creates the building at level 1 straight away, with no construction coroutine and no call to
    /// TryPayForCreation. On success it stores an unpacked record, calls result with the building,
    /// then calls SetDirty.
    /// </summary>
    public void AuthBuildDirect(string buildingId, Vector3 position, Quaternion rotation, Action<IBuilding> result)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to create building without authority");
            result(null);
            return;
        }

        // `result` is invoked on this path as on the other failure paths.
        if (!CanBuild(buildingId))
        {
            result(null);
            return;
        }

        if (m_IsInBuildingState)
        {
            result(null);
            return;
        }

        var data = CreateBuildableData(buildingId, UID, 1, position, rotation);
        Locator.ObjectCreator.RequestCreateWithData<IBuilding>(buildingId, TileTemplate.GetIndex(position).ToCode(), data, b =>
        {
            if (b == null || !b.UID.IsValid)
            {
                result(null);

                return;
            }

            Data.AddOrUpdateBuildingData(new PlayerBuildingData
            {
                ID = buildingId,
                UID = b.UID,
                IsPacked = false
            });

            result(b);
            SetDirty();
        }, false);
    }

    /// <summary>
    /// The building under construction. It is set once the transaction succeeds and cleared by the
    /// finished callback or by a cancel.
    /// </summary>
    public IBuildable ActualBuilding { get; private set; }

    /// <summary>
    /// Id and item that the building is being placed from. CreateBuildableData reads the item's
    /// health, and AuthBuildingProcess removes the item afterwards.
    /// </summary>
    public string CurrentItemId { get; private set; }

    public Item CurrentBuildableItem { get; private set; }

    public bool IsInBuildingProcess { get; private set; }

    /// <summary>
    /// Refused while attacking is blocked, which includes while a building state is active. The
    /// "Active" suffix turns item "Campfire" into "CampfireActive", which CreateBuildableData
    /// treats as a burner.
    /// </summary>
    public void AuthBuildWithItem(Item item)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to create building without authority");
            return;
        }

        if (!Player.Control.CanAttack)
        {
            return;
        }

        CurrentItemId = item.id;
        CurrentBuildableItem = item;

        AuthEnterToBuildingState(item.id + "Active");
    }

    /// <summary>
    /// Blocks attacking under AttackBlocker.Build and raises the event. The subscriber must call
    /// the passed callback, or the flag and the attack block stay in place.
    /// </summary>
    public void AuthEnterToBuildingState(string buildingId)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to create building without authority");
            return;
        }

        m_IsInBuildingState = true;
        Player.Control.AuthSetCanAttack(AttackBlocker.Build, false);

        EnterToBuildingState(buildingId, () =>
        {
            m_IsInBuildingState = false;
            Player.Control.AuthSetCanAttack(AttackBlocker.Build, true);
        });
    }

    /// <summary>
    /// Unique buildings reuse their stored level and others start at 1; for example, a Workshop
    /// record at level 3 is recreated at level 3. onEndDelay runs after a creation failure or a
    /// transaction answer, and onFailure runs on every failure. started runs when the coroutine
    /// begins, and finished runs after the record is saved and the transaction is finished.
    /// </summary>
    public void AuthStartBuildingProcess(string buildingId, Vector3 position, Quaternion rotation, Action started = null, Action finished = null, Action onEndDelay = null, Action onFailure = null)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to build without authority");
            onFailure?.Invoke();
            return;
        }

        if (!CanBuild(buildingId))
        {
            onFailure?.Invoke();
            return;
        }

        PlayerBuildingData building = null;

        if (IsUnique(buildingId))
        {
            building = Data.GetById(buildingId);
        }

        int currentBuildingLevel = building?.Level ?? 1;

        var data = CreateBuildableData(buildingId, UID, currentBuildingLevel, position, rotation);

        Locator.ObjectCreator.RequestCreateWithData(buildingId, TileTemplate.GetIndex(position).ToCode(), data, newBuildableIdentity =>
        {
            if (newBuildableIdentity == null)
            {
                onEndDelay?.Invoke();
                onFailure?.Invoke();
                return;
            }

            var buildable = newBuildableIdentity.GetComponent<IBuildable>();
            buildable.PrepareView();
            // The UID is kept so the transaction callback can look the object up again, since it
            // may be gone by then.
            var newUID = buildable.uid; //save for transaction

            LocalClient.TryTransaction(new[] { newUID }, (key, success) =>
            {
                onEndDelay?.Invoke();

                if (!success)
                {
                    onFailure?.Invoke();
                    return;
                }

                // Stored so AuthCancelBuildingProcess can finish the transaction.
                m_TransactionKey = key;

                var created = Locator.ObjectCreator.Get<IBuildable>(newUID);

                if (created == null)
                {
                    LocalClient.FinishTransaction(key);
                    m_TransactionKey = 0;
                    onFailure?.Invoke();
                    return;
                }

                ActualBuilding = created;

                // Unity runs a coroutine up to its first yield immediately, so started and the
                // tinkering state take effect before payment below.
                StartCoroutine(AuthBuildingProcess(() =>
                {
                    if (started != null)
                    {
                        started();
                    }
                }, () =>
                {
                    Data.AddOrUpdateBuildingData(new PlayerBuildingData
                    {
                        ID = ActualBuilding.id,
                        UID = ActualBuilding.uid,
                        IsPacked = false,
                        Level = (byte)currentBuildingLevel,
                        Items = CreateOrGetBuildingItems(ActualBuilding.id)
                    });

                    m_TransactionKey = 0;
                    LocalClient.FinishTransaction(key);

                    if (finished != null)
                    {
                        finished();
                    }

                    CurrentItemId = null;
                    CurrentBuildableItem = null;
                    ActualBuilding = null;
                }));

                // Payment comes after the coroutine has started. The flag tells a later cancel
                // whether there is anything to refund.
                m_HasPayedForCreation = TryPayForCreation(created);

                // For a unique building that already has a record, the stored items, minus null
                // slots, go into the new object's inventory, so rebuilding keeps its contents.
                var ms = Data.GetById(buildingId);
                if (IsUnique(created.id) && ms != null)
                {
                    var inventory = ActualBuilding.GetComponent<Inventory>();
                    if (inventory != null)
                    {
                        inventory.SetPlayer(Player);
                        inventory.AuthAdd(ms.Items.Where(i => i != null).ToArray());
                    }
                }
            });
        }, true);
    }

    /// <summary>
    /// StopAllCoroutines stops every coroutine on this behaviour, not only construction. With no
    /// building in progress it only resets the state and any open transaction. Otherwise it refunds
    /// if paid, removes the record, the map registration and the object, then finishes the
    /// transaction.
    /// </summary>
    public void AuthCancelBuildingProcess()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Try to Cancel building without authority");
            return;
        }

        IsInBuildingProcess = false;
        StopAllCoroutines();
        Player.States.AuthNormal();

        if (ActualBuilding != null)
        {
            if (m_HasPayedForCreation)
            {
                ReturnCost(ActualBuilding);
            }

            Data.RemoveBuildingData(ActualBuilding.uid);
            Locator.ObjectCreator.MapController.UnregisterMapObeject(ActualBuilding.uid);
            ActualBuilding.Remove();
            ActualBuilding = null;
            m_HasPayedForCreation = false;
        }

        if (m_TransactionKey != 0)
        {
            LocalClient.FinishTransaction(m_TransactionKey);
            m_TransactionKey = 0;
        }
    }

    /// <summary>
    /// Code after the yield runs only if Construction completes. A cancel stops it there, so the
    /// item is not consumed and no record is saved.
    /// </summary>
    private IEnumerator AuthBuildingProcess(Action started, Action finished)
    {
        if (started != null)
        {
            started();
        }

        IsInBuildingProcess = true;
        Player.States.AuthSetTinkeringState();

        if (ActualBuilding.AnimateBuild)
        {
            Player.Control.AuthBuildAction();
        }

        yield return ActualBuilding.Construction();
        Player.States.AuthNormal();

        IsInBuildingProcess = false;

        if (HasAuthority)
        {
            Player.MindSystem.Think("Build" + ActualBuilding.id, Player);

            if (TutorialHintSystem.HasInstance)
            {
                if (ActualBuilding.id == "Shelter")
                {
                    TutorialHintSystem.Instance.ClickToBuildShelterStep.CmdComplete();
                }
                else if (ActualBuilding.id == "Workshop")
                {
                    TutorialHintSystem.Instance.ClickToBuildWorkshopStep.CmdComplete();
                }
            }
        }
        else
        {
            Debug.LogError("Hasn't authority");
        }

        if (!string.IsNullOrEmpty(CurrentItemId))
        {
            // The placed item is removed inside a transaction on the player's inventory. The item
            // fields are cleared whether the transaction succeeds or fails.
            TryTransactionWithSimple(Player.Inventory, () =>
            {
                Player.Inventory.AuthRemove(CurrentItemId);
                CurrentItemId = null;
                CurrentBuildableItem = null;
            }, () =>
            {
                CurrentItemId = null;
                CurrentBuildableItem = null;
            });
        }

        if (finished != null)
        {
            finished();
        }
        else
        {
            // finished saves the record and finishes the transaction, so without it neither
            // happens.
            Debug.LogError("AuthBuildingProcess routine finished() action failed because of NULL. BackMappings not unregistered, buildings not enabled.");
        }
    }
}
