/*
 * Terminal version of the lockable logic, marked obsolete. LockableTerminalData extends the
 * terminal payload: it writes the base fields first and then the lock flag.
 * LockableTerminal<TData> repeats the behaviour's checks on top of NewTerminal and makes its
 * authority methods protected, so that subclasses drive them. When the lock RPC arrives, it raises
 * a parameterless event and then calls the VisualLock or VisualUnlock hook. The non-generic
 * LockableTerminal fixes TData to LockableTerminalData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Transport;
using KeyValueStorage;

namespace NetObjects
{
    /// <summary>
    /// Adds the lock flag after the base terminal fields; reading in the same order keeps the
    /// stream aligned.
    /// </summary>
    public class LockableTerminalData : NewTerminalData
    {
        public override NetDataType DataType => NetDataType.LockableTerminalData;

        public bool IsLocked;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(IsLocked);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            IsLocked = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Shortcut for terminals that need no extra data beyond the lock flag.
    /// </summary>
    [Obsolete("Will be removed in future")]
    public abstract class LockableTerminal : LockableTerminal<LockableTerminalData> {}

    /// <summary>
    /// TData must derive from LockableTerminalData so that Data.IsLocked exists.
    /// </summary>
    [Obsolete("Will be removed in future")]
    public abstract class LockableTerminal<TData> : NewTerminal<TData> where TData : LockableTerminalData, new()
    {
        /// <summary>
        /// Carries no value, so subscribers must read IsLocked themselves; it may be null and is
        /// invoked with a null check.
        /// </summary>
        public event Action LockStateChanged;

        [SerializeField] [Header("Lockable Settings")] private bool m_IsLockedInit;
        /// <summary>
        /// Protected so that subclasses can inspect or reuse the configured rules.
        /// </summary>
        [SerializeField] protected List<LockingCondition> m_LockConditions;
        [SerializeField] protected List<LockingCondition> m_UnlockConditions;

        public bool IsLocked => Data.IsLocked;

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            Data.IsLocked = m_IsLockedInit;
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            Identity.RegisterCommandHandler<LockableTerminalSetLockCmd>(RequestSetLockCmd);
            Identity.RegisterRPCHandler<LockableTerminalSetLockRpc>(RequestSetLockRpc);
        }

        /// <summary>
        /// Same guard as the behaviour: skips the work off the authority or when nothing changes,
        /// and otherwise marks the data dirty before sending the RPC.
        /// </summary>
        protected void AuthSetLockState(bool locked)
        {
            if (!HasAuthority) return;

            if (Data.IsLocked != locked)
            {
                Data.IsLocked = locked;
                SetDirty("Door unlocking");

                var setLockRpc = new LockableTerminalSetLockRpc
                {
                    Locked = Data.IsLocked,
                };

                SendRpc(setLockRpc);
            }
        }

        /// <summary>
        /// Checks the conditions for leaving the current state; quest rules count when their id is
        /// set, and the other rules count when the id or tag fits their search method.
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
        /// Counts only drag rules, so it is false for locks that open only through quests or
        /// equipment.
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
        /// Stops at the first condition that is met; QuestConsume spends the quest item before the
        /// state is applied, and either weapon slot can satisfy EquipmentCheck.
        /// </summary>
        protected bool AuthTryToSetLockedBySender(bool locked, UID sender)
        {
            if (!HasAuthority) return false;

            var result = false;

            foreach (LockingCondition condition in locked ? m_LockConditions : m_UnlockConditions)
            {
                switch (condition.ItemInteractionType)
                {
                    case LockerItemInteractionType.QuestConsume:
                    {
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
                        var player = Locator.ObjectCreator.Get<Player>(sender);
                        if (player == null) continue;

                        if (!condition.IsRequiredItem(player.equipment.FirstWeapon) && !condition.IsRequiredItem(player.equipment.SecondWeapon)) continue;

                        AuthSetLockState(locked);
                        result = true;
                        break;
                    }
                    default: continue;
                }

                // Only a successful case reaches here, so a single condition is applied at most.
                break;
            }

            return result;
        }

        /// <summary>
        /// Unlike the behaviour version, this does not reject a null item up front. A null item
        /// matches no rule and so goes to the returnItem call at the end. Items that are used up
        /// are kept; all others are returned exactly once.
        /// </summary>
        protected bool AuthTryToSetLockedBySenderWithItem(bool locked, UID sender, Item item, Action<Item> returnItem)
        {
            if (!HasAuthority) return false;

            if (returnItem == null)
            {
                Debug.LogError("Locker: returnItem action cannot be null!");
                return false;
            }

            bool result = false;
            List<LockingCondition> conditions = locked ? m_LockConditions : m_UnlockConditions;
            var player = Locator.ObjectCreator.Get<Player>(sender);

            foreach (LockingCondition condition in conditions)
            {
                switch (condition.ItemInteractionType)
                {
                    case LockerItemInteractionType.DragItemCheck:
                    {
                        if (!condition.IsRequiredItem(item)) continue;

                        result = true;
                        returnItem(item);
                        break;
                    }

                    case LockerItemInteractionType.DragItemConsume:
                    {
                        if (!condition.IsRequiredItem(item)) continue;

                        result = true;

                        // Example: Count 3 with CountNeeded 3 reaches 0, so the item is kept
                        // rather than returned.
                        item.Count = item.Count - condition.CountNeeded;
                        if (item.Count <= 0) break;

                        returnItem(item);
                        break;
                    }

                    case LockerItemInteractionType.DragItemDecreaseDurability:
                    {
                        if (!condition.IsRequiredItem(item)) continue;

                        // With health 5 and a decrease of 5, health becomes 0 and the item is
                        // kept.
                        item.health = (float) (item.health - condition.DurabilityDecreasing);
                        result = true;

                        if (item.health <= 0) break;

                        returnItem(item);
                        break;
                    }

                    default: continue;
                }

                break;
            }

            // The state is applied only after the item has been dealt with.
            if (result)
            {
                AuthSetLockState(locked);
            }
            else
            {
                returnItem(item);
            }

            return result;
        }

        /// <summary>
        /// Sends a command; RequestSetLockCmd on the receiving side applies it directly or checks
        /// the conditions.
        /// </summary>
        public void CmdSetLockState(bool locked)
        {
            SendCommand(new LockableTerminalSetLockCmd
            {
                Locked = locked,
            });
        }

        private void RequestSetLockCmd(LockableTerminalSetLockCmd cmd)
        {
            // The authority's own terminals (their command runs here, so the server stamped no key) set the lock;
            // a command from another peer must meet the configured conditions.
            if (cmd.CmdServerKey == 0) AuthSetLockState(cmd.Locked);
            else AuthTryToSetLockedBySender(cmd.Locked, UID.Invalid);
        }

        private void RequestSetLockRpc(LockableTerminalSetLockRpc rpc)
        {
            // The event fires before the visual hook runs.
            LockStateChanged?.Invoke();
            if (rpc.Locked)
            {
                VisualLock();
            }
            else
            {
                VisualUnlock();
            }
        }

        /// <summary>
        /// Empty by default; subclasses override these two hooks to show the locked and unlocked
        /// looks.
        /// </summary>
        protected virtual void VisualLock() { }

        protected virtual void VisualUnlock() { }

        /// <summary>
        /// Adds the lock flag to the base terminal's debug text.
        /// </summary>
        public override string DebugInfo => base.DebugInfo + "\nCurrent lock state: " + IsLocked + "\n";
    }
}
