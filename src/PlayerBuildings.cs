/*
 * Core of PlayerBuildings: a networked behaviour over PlayerBuildingsData that enumerates the
 * player's building records and provides lookups, current-building queries, packing, upgrading and
 * creation helpers. OnInit registers the open/close command handler and a periodic check that
 * closes the current building once its object disappears. Packing deletes the world object in a
 * transaction and marks the record packed with an invalid UID, so CanBuild later allows it to be
 * rebuilt free. Upgrades check ownership and cost, then pay, raise the level and copy it onto the
 * record inside a transaction.
 */
using NetObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PlayerBuildings: NetBehaviour<PlayerBuildingsData>, IEnumerable<PlayerBuildingData> 
{
    /// <summary>
    /// Enumerating PlayerBuildings walks the records in Data, so foreach and LINQ over it see
    /// building data.
    /// </summary>
    public IEnumerator<PlayerBuildingData> GetEnumerator()
    {
        return Data.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Data.GetEnumerator();
    }

    /// <summary>
    /// True whenever the stored UID is valid, even if the object is gone, so GetCurrentBuilding can
    /// still return null.
    /// </summary>
    public bool InBuilding
    {
        get
        {
            return CurrentBuildingUID.IsValid;
        }
    }

    static string DumpItem(Item i)
    {
        return (i != null) ? string.Format("{0}: {1}", i.id, i.Count) : "null: 0";
    }

    /// <summary>
    /// Arguments are numbered so the output reads ID, UID, IsPacked, Level, then the items as "id:
    /// count", with null items shown as "null: 0".
    /// </summary>
    static string DumpBuildingData(PlayerBuildingData b)
    {
        return string.Format(
@"    ID: {1}
    UID: {0}
    IsPacked: {2}
    Level: {3}
    Items: [{4}]", b.UID, b.ID, b.IsPacked, b.Level, string.Join(", ", b.Items.Select(DumpItem).ToArray()));
    }

    public override string DebugInfo
    {
        get
        {
            return base.DebugInfo + "\nBuildings:\n" + string.Join("\n", Data.Select(DumpBuildingData).ToArray());
        }
    }

    /// <summary>
    /// Returns null when not inside a building, or when the stored UID no longer resolves to a
    /// Building.
    /// </summary>
    public Building GetCurrentBuilding()
    {
        if (!InBuilding)
        {
            return null;
        }

        return Locator.ObjectCreator.Get<Building>(CurrentBuildingUID);
    }

    public bool IsUnique(string id)
    {
        return Data.IsUnique(id);
    }

    public KeyValueStorage.UID CurrentBuildingUID
    {
        get { return Data.CurrentBuildingUID; }
    }

    /// <summary>
    /// Returns the record Data exposes as ShelterUID; AuthPackupCurrentBuilding checks its
    /// IsPacked.
    /// </summary>
    public PlayerBuildingData ShelterInfo
    {
        get { return Data.ShelterUID; }
    }

    public PlayerBuildingData WorkshopInfo
    {
        get { return Data.WorkshopInfo; }
    }

    /// <summary>
    /// Linear search that returns the first record with that UID, or null.
    /// </summary>
    public PlayerBuildingData GetByUID(KeyValueStorage.UID uid)
    {
        return Data.FirstOrDefault(b => b.UID == uid);
    }

    public PlayerBuildingData GetById(string id)
    {
        return Data.GetById(id);
    }

    #region Поиск-получение построек

    /// <summary>
    /// First entry of the prefab's cost list; an unknown id throws.
    /// </summary>
    public Cost GetPrimaryCost(string id)
    {
        return m_Prefabs[id].Costs[0];
    }

    /// <summary>
    /// For a unique id with a record, this returns the record's own Items instance, so edits to it
    /// change the stored record. In every other case it returns a new empty container.
    /// </summary>
    public BuildingItemsData CreateOrGetBuildingItems(string id)
    {
        if (IsUnique(id))
        {
            var building = GetById(id);

            if (building != null)
            {
                return building.Items;
            }
        }


        return new BuildingItemsData();
    }

    #endregion

    public bool IsInBuildingStateNow
    {
        get { return m_IsInBuildingState; }
    }

    /// <summary>
    /// Open and Close commands go to the Auth methods, and other actions are ignored. The periodic
    /// check acts only with authority while inside a building whose object can no longer be found,
    /// and then closes it.
    /// </summary>
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<Transport.OpenOrCloseBuildingCmd>(cmd =>
        {
            switch (cmd.Action)
            {
                case Transport.PlayerBuildingAction.Open:
                    AuthOpenBuilding(cmd.BuildingUID);
                    break;
                case Transport.PlayerBuildingAction.Close:
                    AuthCloseCurrentBuilding();
                    break;
            }
        });

        m_BuildingValidityChecker = new PeriodicUpdater(() =>
        {
            if (!HasAuthority || !InBuilding)
            {
                return;
            }

            var building = GetCurrentBuilding();

            if (building != null)
            {
                return;
            }

            AuthCloseCurrentBuilding();
        });
    }

    /// <summary>
    /// Deletion runs inside a transaction, but the map registration is removed right away, whatever
    /// the transaction's outcome.
    /// </summary>
    void DestroyBuilding(KeyValueStorage.UID buildingUID)
    {
        if (!buildingUID.IsValid)
        {
            Debug.LogErrorFormat("Trying to destroy building with invalid id {0}, may be building already packuped?", buildingUID);
            return;
        }

        LocalClient.TryTransactionSimple(new[] { buildingUID }, () =>
        {
            DestroyBuildingObjectInternal(buildingUID);
        });

        Locator.ObjectCreator.MapController.UnregisterMapObeject(buildingUID);
    }

    /// <summary>
    /// The first pass invalidates the UIDs of records whose objects are missing. The second pass
    /// then sees only existing objects and unlinks those owned by another player.
    /// </summary>
    public void RestoreLocalBuildings()
    {
        foreach (var building in Data)
        {
            var buildingObject = Locator.ObjectCreator.Get<Building>(building.UID);

            if (buildingObject == null)
            {
                building.UID = KeyValueStorage.UID.Invalid;
            }
        }

        var refs = Data.ToList()
            .Where(building =>
            {
                var buildingObject = Locator.ObjectCreator.Get<Building>(building.UID);

                return buildingObject != null && buildingObject.OwnerUID != UID;
            }).ToList();

        refs.ForEach(r => UnlinkBrokenLocalBuilding(r.UID));
    }

    void DestroyBuildingObjectInternal(KeyValueStorage.UID buildingUID)
    {
        Locator.ObjectCreator.RequestDelete(buildingUID, 0);
    }

    /// <summary>
    /// Locks both this player and the building. It returns if the object is gone by the time the
    /// transaction runs; otherwise it removes the object and, for unique ids, also requests
    /// deletion.
    /// </summary>
    void UnlinkBrokenLocalBuilding(KeyValueStorage.UID buildingUID)
    {
        Debug.LogWarning("Removing link to non-local building uid " + buildingUID);

        LocalClient.TryTransactionSimple(new[] { UID, buildingUID }, () =>
        {
            var building = Locator.ObjectCreator.Get<Building>(buildingUID);

            if (building == null)
            {
                return;
            }

            building.Remove();

            var buildingData = GetByUID(buildingUID);

            if (IsUnique(buildingData.ID))
            {
                DestroyBuildingObjectInternal(buildingUID);
            }
        });
    }

    /// <summary>
    /// Clears only the unique building records.
    /// </summary>
    internal void AuthResetProgress()
    {
        Data.UniqueBuildings.Clear();
    }

    /// <summary>
    /// Every unique building that is not packed is marked packed and destroyed; its record keeps
    /// its UID here. ToList copies the values first so the loop does not run over the live
    /// dictionary.
    /// </summary>
    public void AuthReset()
    {
        foreach (var building in Data.UniqueBuildings.Values.ToList())
        {
            if (!building.IsPacked)
            {
                building.IsPacked = true;
                DestroyBuilding(building.UID);
                Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.Packup, building.ID));
            }
        }

        // The null-conditional chain skips the notification when there is no tracked quest or no
        // progress.
        if (Player.QuestSystem.TrackedQuest?.GetProgress()?.Last()?.ID == "TPackBuildings")
        {
            Player.QuestSystem.NotifyEvent(new QuestEvent.Custom("PackupBuildings"));
        }

        SetDirty();
    }

    #region ==================   Packup building   ====================

    /// <summary>
    /// Only the owner can pack. The building is closed first so this player's user entry, window
    /// and effect are cleared before the object is deleted. The record then becomes packed with an
    /// invalid UID. Once both the shelter and the workshop records are packed, the quest and
    /// tutorial steps complete.
    /// </summary>
    public void AuthPackupCurrentBuilding()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to pack building without authority");
            return;
        }

        if (!InBuilding)
        {
            return;
        }

        var building = GetCurrentBuilding();

        if (building == null)
        {
            Debug.LogError("CurrentBuilding building is null");
            return;
        }

        if (building.OwnerUID != UID)
        {
            Debug.LogError("Trying to packup building we don't own");
            return;
        }

        AuthCloseCurrentBuilding();
        building.CmdRemoveAllUsers();
        building.Sound.CmdPlay(SoundType.BuildingPackupEffect, 10, false);
        Debug.Log("Packing up building");

        // The record is found by building id, which is how unique records are stored.
        var buildingData = GetById(building.Id);
        DestroyBuilding(building.UID);

        switch (buildingData.ID)
        {
            case "Shelter":
                Player.Tutorial.ShelterPackupStep.CmdComplete();
                break;
            case "Workshop":
                Player.Tutorial.WorkshopPackupStep.CmdComplete();
                break;
        }

        buildingData.IsPacked = true;
        buildingData.UID = KeyValueStorage.UID.Invalid;
        SetDirty();

        var shelter = ShelterInfo;
        var workshop = WorkshopInfo;

        if (shelter != null && workshop != null && shelter.IsPacked && workshop.IsPacked)
        {
            if (Player.QuestSystem.TrackedQuest?.GetProgress()?.Last()?.ID == "TPackBuildings")
            {
                Player.QuestSystem.NotifyEvent(new QuestEvent.Custom("PackupBuildings"));
            }

            Player.Tutorial.PackupBuildingsStep.CmdComplete();
        }

        Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.Packup, buildingData.ID));
    }

    /// <summary>
    /// Checks ownership only; no authority check.
    /// </summary>
    public bool CanPackupCurrentBuilding()
    {
        var building = GetCurrentBuilding();

        return building != null && building.OwnerUID == UID;
    }

    #endregion

    #region ==================   Upgrade building   ====================

    /// <summary>
    /// Targets the next level, e.g. level 2 becomes 3; does nothing when not inside a building.
    /// </summary>
    public void AuthUpgradeCurrentBuilding(Action finished)
    {
        var building = GetCurrentBuilding();

        if (building != null)
        {
            AuthUpgradeCurrentBuilding(building.Level + 1, finished);
        }
    }

    public void AuthUpgradeCurrentBuilding(Action finished, params IInventory[] inventories)
    {
        var building = GetCurrentBuilding();

        if (building != null)
        {
            AuthUpgradeCurrentBuilding(building.Level + 1, finished, inventories);
        }
    }

    /// <summary>
    /// A null current building is passed on, and AuthUpgradeBuilding logs it.
    /// </summary>
    public void AuthUpgradeCurrentBuilding(int level, Action finished)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to upgrade building without authority");
            finished();
            return;
        }

        var building = GetCurrentBuilding();

        AuthUpgradeBuilding(building, level, finished);
    }

    public void AuthUpgradeCurrentBuilding(int level, Action finished, params IInventory[] inventories)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to upgrade building without authority");
            finished();
            return;
        }

        var building = GetCurrentBuilding();

        AuthUpgradeBuilding(building, level, finished, inventories);
    }

    /// <summary>
    /// Checks run in order: authority, null, ownership, CanUpgrade. The transaction locks the
    /// building and the player's inventory, pays UpgradeCost if there is one, raises the object's
    /// level and copies it onto the record as a byte. finished runs whether the transaction
    /// succeeds or fails.
    /// </summary>
    public void AuthUpgradeBuilding(Building building, int level, Action finished = null)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to upgrade building without authority");
            if (finished != null)
            {
                finished();
            }
            return;
        }

        if (building == null)
        {
            Debug.LogError("building is null");
            return;
        }

        if (building.OwnerUID != UID)
        {
            Debug.LogErrorFormat("Can't upgrade building with owner {0} while I'm {1}", building.OwnerUID, UID);

            if (finished != null)
            {
                finished();
            }
            return;
        }

        if (!CanUpgrade(building))
        {
            Debug.LogWarningFormat("Building with id {0} can't be upgraded", building.Id);

            if (finished != null)
            {
                finished();
            }
            return;
        }

        LocalClient.TryTransactionSimple(new[] { building.UID, Player.Inventory.UID }, () =>
        {
            if (building.UpgradeCost != null)
            {
                building.UpgradeCost.Pay(Player);
            }

            building.AuthUpgrade((byte)level);

            var data = GetByUID(building.UID);

            if (data != null)
            {
                data.Level = (byte)level;
            }

            SetDirty("Upgrade building");

            if (finished != null)
            {
                finished();
            }
        }, () =>
        {
            if (finished != null)
            {
                finished();
            }
        });
    }

    /// <summary>
    /// Same flow, but it locks each given inventory's model uid plus the building UID, and pays
    /// from those inventories.
    /// </summary>
    public void AuthUpgradeBuilding(Building building, int level, Action finished, params IInventory[] inventories)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to upgrade building without authority");
            if (finished != null)
            {
                finished();
            }
            return;
        }

        if (building == null)
        {
            Debug.LogError("building is null");
            return;
        }

        if (building.OwnerUID != UID)
        {
            Debug.LogErrorFormat("Can't upgrade building with owner {0} while I'm {1}", building.OwnerUID, UID);

            if (finished != null)
            {
                finished();
            }
            return;
        }

        if (!CanUpgrade(building, inventories))
        {
            Debug.LogWarningFormat("Building with id {0} can't be upgraded", building.Id);

            if (finished != null)
            {
                finished();
            }
            return;
        }

        LocalClient.TryTransactionSimple(inventories.Select(inv => inv.Model.uid).Append(building.UID), () =>
        {
            if (building.UpgradeCost != null)
            {
                building.UpgradeCost.Pay(Player, inventories);
            }

            building.AuthUpgrade((byte)level);

            var data = GetByUID(building.UID);

            if (data != null)
            {
                data.Level = (byte)level;
            }

            SetDirty("Upgrade building");

            if (finished != null)
            {
                finished();
            }
        }, () =>
        {
            if (finished != null)
            {
                finished();
            }
        });
    }

    public bool CanUpgradeCurrentBuilding()
    {
        return CanUpgrade(GetCurrentBuilding());
    }

    public bool CanUpgradeCurrentBuilding(params IInventory[] inventories)
    {
        var building = GetCurrentBuilding();
        return CanUpgrade(building, inventories);
    }

    /// <summary>
    /// Defaults to the player's own inventory alone.
    /// </summary>
    public bool CanUpgrade(IBuilding building)
    {
        return CanUpgrade(building, new[] { Player.Inventory as IInventory });
    }

    /// <summary>
    /// Short-circuits in order, so UpgradeCost is read only after the building exists, has an
    /// upgrade and passes CanUpgradeBy.
    /// </summary>
    public bool CanUpgrade(IBuilding building, params IInventory[] inventories)
    {
        return building != null
            && building.HasUpgrade
            && building.CanUpgradeBy(Player, inventories)
            && building.UpgradeCost.CanPay(Player, inventories);
    }

    #endregion

    /// <summary>
    /// Removes the record only when the "Sleigh" entry holds this UID; an invalid UID is ignored.
    /// </summary>
    public void RemoveSleighData(KeyValueStorage.UID sleighUID)
    {
        if (!sleighUID.IsValid)
        {
            return;
        }

        if (Data.UniqueBuildings.Any(a => a.Key == "Sleigh" && a.Value.UID == sleighUID))
        {
            Data.RemoveBuildingData(sleighUID);
        }
    }

    /// <summary>
    /// Builds the serialized creation payload: level, owner and the prefab's designer stats. When
    /// the building is placed from a damaged item, the item's health replaces Health; for example,
    /// an item at 40 of 100 gives a Health stat of 40. A full-health item keeps the designer value.
    /// </summary>
    private byte[] CreateBuildableData(string id, KeyValueStorage.UID ownerUid, int level, Vector3 position, Quaternion rotation)
    {
        BuildingData buildingData;
        // Burner buildings need the BurnerData subtype for their extra state; a campfire placed from its item is
        // "CampfireActive".
        if (id.StartsWith("Campfire") || id == "Furnace")
        {
            buildingData = new BurnerData
            {
                Level = (byte)level,
                OwnerUID = ownerUid
            };
        }
        else
        {
            buildingData = new BuildingData
            {
                Level = (byte)level,
                OwnerUID = ownerUid
            };
        }

        foreach (var stat in PrefabStorage.Get<IStatHolder>(id).DesignersStats)
        {
            if (stat.type == StatType.Health && CurrentBuildableItem != null && CurrentBuildableItem.health < CurrentBuildableItem.healthMax)
            {
                buildingData.Add(new Stat(StatType.Health) { value = CurrentBuildableItem.health });
                continue;
            }

            buildingData.Add(stat);
        }

        // The transform and the building data are wrapped together and serialized to bytes for the
        // creation request.
        return NetData.SerializeObject(NetData.BuildingPrefabData(new NetTransformData
        {
            Position = position,
            Rotation = rotation
        }, buildingData));
    }

    /// <summary>
    /// Pays only the first cost, and only when NeedPay allows it. It reports whether it paid and
    /// raises BuildingPaid once for each resource type with a positive amount, read after paying.
    /// </summary>
    private bool TryPayForCreation(IBuildable building)
    {
        if (!NeedPay(building.id) || building.Costs.Length == 0)
        {
            return false;
        }

        var cost = building.Costs[0];

        cost.Pay(Player);

        foreach (ResourceType val in Enum.GetValues(typeof(ResourceType)))
        {
            var amount = cost.GetAmount(val, Player);

            if (amount > 0)
            {
                BuildingPaid(new Item(val.ToString(), amount));
            }
        }


        return true;
    }

    /// <summary>
    /// Refunds Costs[0], the same entry TryPayForCreation charges.
    /// </summary>
    private void ReturnCost(IBuildable building)
    {
        building.Costs[0].Return(Player);
    }

    /// <summary>
    /// Non-unique buildings always pay. Unique ones pay only while no record exists, so rebuilding
    /// a packed Shelter is free.
    /// </summary>
    private bool NeedPay(string buildingId)
    {
        return !IsUnique(buildingId) || !Data.HasBuildingData(buildingId);
    }
}
