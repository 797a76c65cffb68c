/*
 * Keeps one networked lock flag for an object and decides when it may change.
 * LockableBehaviourData carries only that flag. LockableBehaviour seeds it from the inspector flag
 * and, on the authority, changes it in one of two ways: directly, or after checking a list of
 * LockingCondition entries against quest items, the sender's weapons or a dragged item. Requests
 * that try to change the state use the list for the requested direction, while the queries use the
 * list for the opposite of the current state. An accepted change marks the data dirty and sends an
 * RPC whose handler raises LockStateChanged.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using CodeStage.AntiCheat.ObscuredTypes;

namespace NetObjects
{
    /// <summary>
    /// One inspector rule: what kind of interaction satisfies it, how the item is matched, and what
    /// using the item costs.
    /// </summary>
    [Serializable]
    public struct LockingCondition
    {
        public LockerItemInteractionType ItemInteractionType;
        public LockerItemSearchMethod SearchMethod;
        public string RequiredItemId;
        public ItemTag RequiredItemTag;
        public int CountNeeded;
        public float DurabilityDecreasing;

        /// <summary>
        /// Checks count before identity, so CountNeeded 3 against an item with Count 2 fails even
        /// when the id matches. An empty id or a None tag never matches, so a half-filled rule
        /// accepts no item at all.
        /// </summary>
        public bool IsRequiredItem(Item item)
        {
            if (item == null) return false;
            if (item.Count < CountNeeded) return false;

            switch (SearchMethod)
            {
                case LockerItemSearchMethod.ByID:
                {
                    if (String.IsNullOrEmpty(RequiredItemId)) return false;
                    return item.id == RequiredItemId;
                }

                case LockerItemSearchMethod.ByTag:
                {
                    if (RequiredItemTag == ItemTag.None) return false;

                    return item.ContainsTag(RequiredItemTag);
                }

                // Search methods other than ByID and ByTag match nothing.
                default: return false;
            }
        }
    }

    /// <summary>
    /// Network payload of a single boolean; Serialize and Deserialize must keep the same field
    /// order, and formatVersion is not consulted.
    /// </summary>
    public class LockableBehaviourData : NetData
    {
        public override NetDataType DataType => NetDataType.LockableBehaviourData;

        public bool IsLocked;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(IsLocked);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            IsLocked = reader.ReadBoolean();
        }
    }

    public class LockableBehaviour : NetBehaviour<LockableBehaviourData>
    {
        /// <summary>
        /// Starts as an empty lambda so it can be invoked with no subscribers and no null check.
        /// </summary>
        public event Action<bool> LockStateChanged = (a) => { };

        [Header("Lockable Settings")]
        [SerializeField] private bool m_IsLockedInit;
        /// <summary>
        /// Lock conditions are checked when a request asks to lock; unlock conditions when it asks
        /// to unlock.
        /// </summary>
        [SerializeField] private List<LockingCondition> m_LockConditions;
        [SerializeField] private List<LockingCondition> m_UnlockConditions;

        public bool IsLocked => Data.IsLocked;

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            Data.IsLocked = m_IsLockedInit;
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            // These handlers must be registered in OnInit so the command and RPC below have
            // somewhere to land.
            Identity.RegisterCommandHandler<LockableTerminalSetLockCmd>(RecieveSetLockCmd);
            Identity.RegisterRPCHandler<LockableTerminalSetLockRpc>(RecieveSetLockRpc);
        }

        /// <summary>
        /// Looks at the conditions for leaving the current state and reports whether any of them is
        /// usable. Quest types need only a non-empty id, with the search method ignored. The other
        /// types need an id or a tag that fits their search method. An empty list gives false, and
        /// interaction types not named here fall out of the switch and are skipped.
        /// </summary>
        public bool IsLockCanBeInteracted
        {
            get
            {
                foreach (LockingCondition condition in Data.IsLocked ? m_UnlockConditions : m_LockConditions)
                {
                    switch (condition.ItemInteractionType)
                    {
                        case LockerItemInteractionType.QuestCheck:
                        case LockerItemInteractionType.QuestConsume:
                        {
                            if (String.IsNullOrEmpty(condition.RequiredItemId)) continue;
                            return true;
                        }

                        case LockerItemInteractionType.EquipmentCheck:
                        case LockerItemInteractionType.DragItemCheck:
                        case LockerItemInteractionType.DragItemConsume:
                        case LockerItemInteractionType.DragItemDecreaseDurability:
                        {
                            if (condition.SearchMethod == LockerItemSearchMethod.ByID && !String.IsNullOrEmpty(condition.RequiredItemId)) return true;

                            if (condition.SearchMethod == LockerItemSearchMethod.ByTag && condition.RequiredItemTag != ItemTag.None) return true;

                            break;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Like IsLockCanBeInteracted but counts only drag types, so a lock whose only rules are
        /// EquipmentCheck or quest rules reports false here.
        /// </summary>
        public bool IsLockCanBeInteractedWithItem
        {
            get
            {
                foreach (LockingCondition condition in Data.IsLocked ? m_UnlockConditions : m_LockConditions)
                {
                    switch (condition.ItemInteractionType)
                    {
                        case LockerItemInteractionType.DragItemCheck:
                        case LockerItemInteractionType.DragItemConsume:
                        case LockerItemInteractionType.DragItemDecreaseDurability:
                        {
                            if (condition.SearchMethod == LockerItemSearchMethod.ByID && !String.IsNullOrEmpty(condition.RequiredItemId)) return true;

                            if (condition.SearchMethod == LockerItemSearchMethod.ByTag && condition.RequiredItemTag != ItemTag.None) return true;

                            break;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Matches the item against every condition for leaving the current state, whatever its
        /// interaction type, and returns at the first match.
        /// </summary>
        public bool CanBeInteractedWithItem(Item item)
        {
            foreach (LockingCondition condition in Data.IsLocked ? m_UnlockConditions : m_LockConditions)
            {
                if (condition.IsRequiredItem(item)) return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing off the authority or when the state is already the requested one, so
        /// repeated calls send no extra dirty mark or RPC.
        /// </summary>
        public void AuthSetLockState(bool locked)
        {
            if (!HasAuthority) return;

            if (Data.IsLocked != locked)
            {
                Data.IsLocked = locked;
                SetDirty("Door unlocking");

                var setLockRpc = new LockableTerminalSetLockRpc
                {
                    Locked = Data.IsLocked
                };

                SendRpc(setLockRpc);
            }
        }

        /// <summary>
        /// The first condition that is met applies the state and ends the loop. Conditions that are
        /// not met, and unsupported types, go on to the next entry. The result is true even if the
        /// lock was already in that state.
        /// </summary>
        public bool AuthTryToSetLockStateBySender(bool locked, UID sender)
        {
            if (!HasAuthority) return false;

            var result = false;

            foreach (LockingCondition condition in locked ? m_LockConditions : m_UnlockConditions)
            {
                switch (condition.ItemInteractionType)
                {
                    case LockerItemInteractionType.QuestConsume:
                    {
                        // The quest item is consumed before the state is set, and only for the
                        // first QuestConsume entry that succeeds.
                        if (condition.RequiredItemId == null || !Locator.QuestSystem.ConsumeQuestItem(condition.RequiredItemId)) continue;
                    
                        AuthSetLockState(locked);
                        result = true;
                        break;
                    }
                    case LockerItemInteractionType.QuestCheck:
                    {
                        if (condition.RequiredItemId == null || !Locator.QuestSystem.CheckQuestItem(condition.RequiredItemId)) continue;

                        AuthSetLockState(locked);
                        result = true;
                        break;
                    }
                    case LockerItemInteractionType.EquipmentCheck:
                    {
                        // The sender is resolved to a Player; a match on either the first or the
                        // second weapon is enough.
                        var player = Locator.ObjectCreator.Get<Player>(sender);
                        if (player == null) continue;

                        if (!condition.IsRequiredItem(player.equipment.FirstWeapon) && !condition.IsRequiredItem(player.equipment.SecondWeapon)) continue;

                        AuthSetLockState(locked);
                        result = true;
                        break;
                    }
                    default: continue;
                }

                // Reached only after a case succeeds, so only one condition is ever applied per
                // call.
                break;
            }

            return result;
        }

        /// <summary>
        /// Takes the dragged item, which must come back through returnItem unless it is used up.
        /// Example: CountNeeded 2 with Count 5 leaves 3, and the item is returned; Count 2 leaves
        /// 0, and the item is kept. With DurabilityDecreasing 4, health 10 drops to 6 and the item
        /// is returned, while health 4 drops to 0 and the item is kept.
        /// </summary>
        public bool AuthTryToSetLockStatedBySenderWithItem(bool locked, Player player, Item item, Action<Item> returnItem)
        {
            if (!HasAuthority) return false;

            if (item == null) return false;

            if (returnItem == null)
            {
                Debug.LogError("Locker: returnItem action cannot be null!");
                return false;
            }

            var result = false;

            foreach (LockingCondition condition in locked ? m_LockConditions : m_UnlockConditions)
            {
                switch (condition.ItemInteractionType)
                {
                    case LockerItemInteractionType.DragItemCheck:
                    {
                        if (!condition.IsRequiredItem(item)) continue;

                        result = true;
                        // Returned here, and because result is now true it is not returned again
                        // at the end.
                        returnItem(item);
                        break;
                    }
                    case LockerItemInteractionType.DragItemConsume:
                    {
                        if (!condition.IsRequiredItem(item)) continue;

                        result = true;

                        item.Count = item.Count - condition.CountNeeded;
                        if (item.Count <= 0) break;

                        returnItem(item);
                        break;
                    }
                    case LockerItemInteractionType.DragItemDecreaseDurability:
                    {
                        if (!condition.IsRequiredItem(item)) continue;

                        item.health = (ObscuredFloat)(item.health - condition.DurabilityDecreasing);
                        result = true;

                        if (item.health <= 0) break;

                        returnItem(item);
                        break;
                    }
                    default: continue;
                }

                break;
            }

            // The lock changes only after the item has been handled; when nothing matched, the
            // untouched item goes back.
            if (result) AuthSetLockState(locked);
            else returnItem(item);

            return result;
        }

        /// <summary>
        /// Sends the request as a command; RecieveSetLockCmd on the receiving side decides whether
        /// it takes effect.
        /// </summary>
        public void CmdSetLockState(bool locked)
        {
            SendCommand(new LockableTerminalSetLockCmd
            {
                Locked = locked
            });
        }

        private void RecieveSetLockCmd(LockableTerminalSetLockCmd cmd)
        {
            // The authority's own command (run here, so the server stamped no key) sets the lock; one from another
            // peer must meet the configured conditions.
            if (cmd.CmdServerKey == 0) AuthSetLockState(cmd.Locked);
            else AuthTryToSetLockStateBySender(cmd.Locked, UID.Invalid);
        }

        private void RecieveSetLockRpc(LockableTerminalSetLockRpc rpc)
        {
            // Passes the state carried in the RPC to subscribers.
            LockStateChanged(rpc.Locked);
        }

        /// <summary>
        /// Appends the current flag to the base debug text.
        /// </summary>
        public override string DebugInfo => base.DebugInfo + "\nCurrent lock state: " + IsLocked + "\n";
    }
}
