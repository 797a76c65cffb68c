/*
 * Defines a lockable, lootable container and its synced state. VaultData adds an IsSearched flag
 * that is written after the base usable data. When initial data is created, the Vault sizes its
 * inventory, puts the fixed items in first, then fills further slots with loot rolled from a
 * template, which may lock the vault. When used, a locked vault tries to unlock, a searched vault
 * opens its window, and an unsearched one raises TinkeringRequested. AuthPerformAfterTinkering
 * marks the vault searched and opens the window. The hint text follows the lock and search state
 * and is refreshed through HintChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using Transport;
using UnityEngine;
using NewNetMsg;

namespace NetObjects
{
    public class VaultData : UsableData
    {
        public bool IsSearched;

        public override NetDataType DataType => NetDataType.VaultData;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            // Written after the base fields, so Deserialize must read it in the same position.
            writer.Write(IsSearched);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            
            IsSearched = reader.ReadBoolean();
        }
    }

    [RequireComponent(typeof(TinkeringBehaviour))]
    [RequireComponent(typeof(Sound))]
    [RequireComponent(typeof(IInventory))]
    [RequireComponent(typeof(LockableBehaviour))]
    public class Vault : UsableCmd<VaultData>, ITinkerable, IUsableWithItemHintOwner, ISimpleHintOwner
    {
        private const float OWNER_UPDATE_PERIOD = .2f; // in seconds

        /// <summary>
        /// The inspector limits the size to 0–15 slots, and CreateInitialData applies it.
        /// </summary>
        [Range(0, 15)]
        [SerializeField]
        private int m_InventorySize = 1;

        [SerializeField]
        private List<ItemEntry> m_FixedItemsList;

        [SerializeField]
        private VaultLootTemplate m_LootTemplate;

        [SerializeField]
        private string m_VaultName = "";

        private IInventory m_Inventory;
        private LockableBehaviour m_LockableBehaviour;
        private Sound m_Sound;

        /// <summary>
        /// Looks up the component on first access and caches it; RequireComponent makes sure the
        /// component exists.
        /// </summary>
        public IInventory Inventory => m_Inventory ?? (m_Inventory = GetComponent<IInventory>());
        
        private LockableBehaviour LockableBehaviour => m_LockableBehaviour ?? (m_LockableBehaviour = GetComponent<LockableBehaviour>());
        private Sound Sound => m_Sound ?? (m_Sound = GetComponent<Sound>());

        private float m_LastUpdateTime;
        
        #region ITinkerable
        public event Action<KeyValueStorage.UID> TinkeringRequested;
        #endregion

        #region IHintOwner
        public event Action<KeyValueStorage.UID> VaultSearched;
        public event Action HintChanged;
        
        /// <summary>
        /// Locked takes precedence over searched, and the parts are joined with no separator. For
        /// example, an empty name on a locked vault gives "Interface:VaultLocked".
        /// </summary>
        public string HintText => "Interface:" + (!string.IsNullOrEmpty(m_VaultName) ? m_VaultName : "Vault") +
            (LockableBehaviour.IsLocked ? "Locked" : Data.IsSearched ? "Searched" : string.Empty);

        public string VaultWindowTitle => "Interface:" + (!string.IsNullOrEmpty(m_VaultName) ? m_VaultName : "Vault");
        public Vector3 HintOffset => Vector3.up;
        public Transform HintTransform => transform;

        public string UseWithItemText(Item a)
        {
            return "Interface:ToUnlock";
        }

        /// <summary>
        /// Shown only when the vault is locked and its lock accepts an item.
        /// </summary>
        public bool ShowUseWithItemHint => LockableBehaviour.IsLocked && LockableBehaviour.IsLockCanBeInteractedWithItem;
        
        #endregion

        private int Rand(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();
           
            // Data received with the vault already searched must refresh the hint text, because no
            // local search event fired.
            if (Data.IsSearched)
                HintChanged?.Invoke();
        }

        public override void CreateInitialData()
        {
            base.CreateInitialData();

            Inventory.AuthChangeSize(m_InventorySize);

            int slot = 0;
            // Fixed items go into slots from 0, capped at the inventory size. With 3 fixed items
            // and size 2, only slots 0 and 1 are filled and the third item is dropped.
            for (; slot < Mathf.Min(m_FixedItemsList.Count, Inventory.Size); slot++)
            {
                var item = new Item(m_FixedItemsList[slot].ItemId, m_FixedItemsList[slot].SpawnCount);
                if (item != null)
                    Inventory.AuthPut(item, slot);
            }

            if (m_LootTemplate != null)
            {
                var lastFixedSlot = slot;
                // Rolled slots continue after the fixed ones and are also capped at the size. With
                // 1 fixed item, a roll of 3 and size 2, only slot 1 receives loot.
                var currentSlot = lastFixedSlot + m_LootTemplate.RollSlotsCount(Rand);
                var tableId = "";

                for (; slot < Mathf.Min(currentSlot, Inventory.Size); slot++)
                {
                    // tableId is passed in and replaced by each roll, so every roll is given the
                    // previous roll's table id.
                    var item = m_LootTemplate.RollItem(Rand, tableId, out var shouldLock, out tableId);
                    if (item != null)
                    {
                        // Any single rolled item that asks for a lock locks the whole vault, and
                        // nothing here unlocks it again.
                        if (shouldLock)
                            LockableBehaviour.AuthSetLockState(true);

                        Inventory.AuthPut(item, slot);
                    }
                }
            }
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            // Paired with the removal in OnUninit so the hint follows lock changes only while the
            // vault is initialised.
            LockableBehaviour.LockStateChanged += OnLockStateChanged;
        }

        public override void OnUninit()
        {
            base.OnUninit();
            LockableBehaviour.LockStateChanged -= OnLockStateChanged;
        }

        public override bool CanBeUsedWithItemBy(Player sender, Item item)
        {
            if (!base.CanBeUsedWithItemBy(sender, item)) return false;

            // Using an item is allowed only while the vault is locked and its lock can be
            // interacted with.
            return LockableBehaviour.IsLocked && LockableBehaviour.IsLockCanBeInteracted;
        }

        public bool IsRequiredItem(Item item)
        {
            return LockableBehaviour.CanBeInteractedWithItem(item);
        }

        public override void AuthPerform(KeyValueStorage.UID sender)
        {
            base.AuthPerform(sender);
            
            if (!HasAuthority) return;

            // The lock is checked first, so a locked vault never opens or starts tinkering. An
            // unlock attempt plays the unlock sound on success and the stuck sound on failure.
            if (LockableBehaviour.IsLocked)
            {
                if (LockableBehaviour.AuthTryToSetLockStateBySender(false, sender))
                {
                    Sound.CmdPlay(m_LootTemplate?.UnlockSound);
                }
                else
                {
                    Sound.CmdPlay(m_LootTemplate?.StuckSound);
                }
            }
            else if (Data.IsSearched)
                AuthOpenVaultWindow(sender);
            else
                TinkeringRequested(sender);
        }

        public override void AuthPerformWithItem(KeyValueStorage.UID sender, Item item)
        {
            base.AuthPerformWithItem(sender, item);
            
            if (LockableBehaviour.IsLocked)
            {
                var player = Locator.ObjectCreator.Get<Player>(sender);
                // The callback sends the given item to the player's inventory as an add-or-throw
                // command, with a drop point one unit above the vault. On success, tinkering is
                // requested right away.
                if (LockableBehaviour.AuthTryToSetLockStatedBySenderWithItem(false, player, item, i => { player.Inventory.SendCommand(new InvAddOrThrowCmd {Item = i, DropPosition = transform.position + Vector3.up}); }))
                {
                    TinkeringRequested(sender);
                    
                    Sound.CmdPlay(m_LootTemplate?.UnlockSound);
                }
            }
        }

        public void AuthPerformAfterTinkering(KeyValueStorage.UID sender)
        {
            // Only the first call sets the flag, marks the data dirty for sync and raises the
            // events. Later calls only reopen the window.
            if (!Data.IsSearched)
            {
                Data.IsSearched = true;
                SetDirty("Vault searched");
                VaultSearched?.Invoke(sender);

                HintChanged?.Invoke();
            }

            AuthOpenVaultWindow(sender);
        }

        private void AuthOpenVaultWindow(KeyValueStorage.UID sender)
        {
            // Sends the player an open-window command that names this vault's UID as the owner. If
            // the sender cannot be resolved to a player, it logs an error and opens nothing.
            if (!HasAuthority) return;

            var recipient = Locator.ObjectCreator.Get<Player>(sender);
            if (recipient == null)
            {
                Debug.LogError("Unexpected player is null");
                return;
            }

            recipient.Windows.SendCommand(new OpenWindowCmd
            {
                WindowType = WindowType.Vault,
                WindowOwner = UID
            });
            
            Sound.CmdPlay(m_LootTemplate?.OpenSound);
        }

        private void OnLockStateChanged(bool a)
        {
            HintChanged?.Invoke();
        }
    }
}
