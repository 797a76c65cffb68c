/*
 * Turns tutorial highlight requests into visual highlights, either on UI Highlighter components or
 * on Shining components of networked world objects. Player.NewTutorial.WantsToHighlightElement
 * drives everything through OnWantsToHiglight. Toolbar elements map to serialized highlighters.
 * Inventory slots, workshop receipts and shelter skills are looked up by id when activated, and
 * the inventory and receipt highlights are looked up again when their slots or receipt section
 * change. World objects are found by name as they are initialized and stored per element; each
 * active request is a NetObjectHighlighted entry that lights the Shining stored for its element.
 * OnInit subscribes and scans existing objects; OnUninit removes the subscriptions.
 */
using NetObjects;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
    public class HighlightController : PlayerUIBehaviour
    {
        [Header("ToolBars")]
        [SerializeField] private Highlighter m_ToolBuildingsHightlighter;
        [SerializeField] private Highlighter m_ToolBuildingsShelterHightlighter;
        [SerializeField] private Highlighter m_ToolBuildingsWorkshopHightlighter;
        [SerializeField] private Highlighter m_ToolMapHightlighter;
        [SerializeField] private Highlighter m_ToolJournalHightlighter;
        [SerializeField] private Highlighter m_ToolEquipmentHightlighter;

        /// <summary>
        /// State for the single inventory highlight: whether it is on, the Highlighter currently
        /// lit, and the item id used to find it again.
        /// </summary>
        bool isInventoryItemHighlighted = false;
        Highlighter m_CurrentInventoryHighlighter;
        string m_CurrentInventoryHighlightedItemId = "";

        bool isRecieptHighlighted = false;
        Highlighter m_CurrentRecieptHighlighter;
        string m_CurrentRecieptHighlightedItemId = "";

        bool isSkillHighlighted = false;
        Highlighter m_CurrentSkillHighlighter;
        string m_CurrentSkillId = "";

        /// <summary>
        /// The Shining found for each world element; a later object matching the same element
        /// overwrites the earlier entry.
        /// </summary>
        Dictionary<HighlightedElement, Shining> m_highlightedNetObjects = new Dictionary<HighlightedElement, Shining>();

        /// <summary>
        /// One active highlight request for a world element; it keeps the Shining it switched on so
        /// it can switch it off, and looks it up again whenever the controller's map changes.
        /// </summary>
        private class NetObjectHighlighted
        {
            HighlightController Controller;
            public bool IsHighlighted { get => isHighlighted; }
            bool isHighlighted = false;
            public HighlightedElement elementType { get => type; }
            private HighlightedElement type = HighlightedElement.None;

            private Shining currentShining;
            public NetObjectHighlighted(HighlightController HC, HighlightedElement type)
            {
                this.type = type;
                Controller = HC;
            }

            public void ActivateNetObjectHighlight(bool activate)
            {
                // A repeated activation is ignored, but a deactivation always runs, even when
                // nothing is highlighted.
                if (activate && activate == isHighlighted)
                    return;

                isHighlighted = activate;

                if (activate)
                {
                    // If no Shining is registered yet, currentShining becomes null and nothing
                    // lights; OnObjectChanges picks it up once the object appears.
                    Controller.m_highlightedNetObjects.TryGetValue(type, out currentShining);
                    if (currentShining != null)
                        currentShining.ActivateShining(true);
                }
                else
                {
                    if (currentShining != null)
                        currentShining.ActivateShining(false);
                }
            }
            /// <summary>
            /// Called after the controller's map may have changed; it lights the looked-up Shining
            /// only when it differs from the one held before, so a repeated notification does not
            /// re-activate the same object.
            /// </summary>
            public void OnObjectChanges()
            {
                if (isHighlighted)
                {
                    var prevShining = currentShining;
                    Controller.m_highlightedNetObjects.TryGetValue(type, out currentShining);

                    if (currentShining != null)
                        if (prevShining != currentShining)
                            currentShining.ActivateShining(true);
                }
                else
                {
                    // When not highlighted, the held Shining is switched off again.
                    if (currentShining != null)
                        currentShining.ActivateShining(false);
                }
            }
        }

        /// <summary>
        /// Active world-element requests; ChangeNetObjectsList keeps at most one entry per element.
        /// </summary>
        private List<NetObjectHighlighted> HighlightedNetObjects = new List<NetObjectHighlighted>();

        WorkshopTabController m_WorkshopController;
        /// <summary>
        /// Found lazily under InventoryRoot including inactive children, then cached; while none is
        /// found the search runs again on every access.
        /// </summary>
        WorkshopTabController WorkshopController
        {
            get
            {
                if (m_WorkshopController != null)
                    return m_WorkshopController;

                return m_WorkshopController = PlayerUIRoot.InventoryRoot.GetComponentInChildren<WorkshopTabController>(true);
            }
        }

        ShelterTabController m_ShelterController;
        /// <summary>
        /// Same lazy, cached lookup as WorkshopController, for the shelter tab.
        /// </summary>
        ShelterTabController ShelterController
        {
            get
            {
                if (m_ShelterController != null)
                    return m_ShelterController;

                return m_ShelterController = PlayerUIRoot.InventoryRoot.GetComponentInChildren<ShelterTabController>(true);
            }
        }

        /// <summary>
        /// Existing objects are processed before subscribing to ObjectInitialized, so objects
        /// created before this controller are registered too.
        /// </summary>
        protected override void OnInit()
        {
            Player.NewTutorial.WantsToHighlightElement += OnWantsToHiglight;
            foreach (var ident in Locator.ObjectCreator)
            {
                OnNetObjectInitialized(ident);
            }
            Locator.ObjectCreator.ObjectInitialized += OnNetObjectInitialized;
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnUninit()
        {
            Player.NewTutorial.WantsToHighlightElement -= OnWantsToHiglight;
            // Removing a handler that was never added is a no-op for C# events, so these
            // unsubscriptions are done unconditionally.
            Player.Inventory.SlotChanged -= OnSlotChangedHighlightUpdate;

            if (WorkshopController != null)
              WorkshopController.RecieptSectionFilled -= OnRecieptsChangedHighlightUpdate;

            Locator.ObjectCreator.ObjectInitialized -= OnNetObjectInitialized;
        }

        /// <summary>
        /// itemId is used only by InventorySlot, WorkshopReciept and ShelterSkill, as an item,
        /// receipt or skill id.
        /// </summary>
        private void OnWantsToHiglight(bool isActivate, HighlightedElement element, string itemId = null)
        {
            switch (element)
            {
                case HighlightedElement.ToolBuildings:
                    if (m_ToolBuildingsHightlighter != null)
                        m_ToolBuildingsHightlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ToolBuildingsShelter:
                    if (m_ToolBuildingsShelterHightlighter != null)
                        m_ToolBuildingsShelterHightlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ToolBuildingsWorkshop:
                    if (m_ToolBuildingsWorkshopHightlighter != null)
                        m_ToolBuildingsWorkshopHightlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ToolMap:
                    if (m_ToolMapHightlighter != null)
                        m_ToolMapHightlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ToolJournal:
                    if (m_ToolJournalHightlighter != null)
                        m_ToolJournalHightlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ToolEquipment:
                    if (m_ToolEquipmentHightlighter != null)
                        m_ToolEquipmentHightlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.InventorySlot:
                    ActivateInventoryHighlight(isActivate, itemId);
                    break;
                case HighlightedElement.WorkshopReciept:
                    ActivateRecieptHighlight(isActivate, itemId);
                    break;
                case HighlightedElement.ShelterSkill:
                    ActivateSkillHighlight(isActivate, itemId);
                    break;
                case HighlightedElement.WorkshopUpgrade:
                    if (WorkshopController != null)
                        WorkshopController.UpgradeButtonHighlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.WorkshopPackup:
                    if (WorkshopController != null)
                        WorkshopController.PackupButtonHighlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ShelterPackup:
                    if (ShelterController != null)
                        ShelterController.PackupButtonHighlighter.ActivateHighlight(isActivate);
                    break;
                case HighlightedElement.ShelterUpgrade:
                    if (ShelterController != null)
                        ShelterController.UpgradeButtonHighlighter.ActivateHighlight(isActivate);
                    break;
                // World elements are highlighted through their Shining components rather than a UI
                // Highlighter.
                case HighlightedElement.ChestWithTents:
                case HighlightedElement.Hatch:
                case HighlightedElement.Alaskamap:
                case HighlightedElement.WorkshopBuilding:
                case HighlightedElement.ShelterBuilding:
                case HighlightedElement.CampfireBuilding:
                    ChangeNetObjectsList(isActivate, element);
                    break;
                // Any element without a case here only logs an error.
                default:
                    Debug.LogError("Wants to highlight element which not exists");
                    break;
            }
        }

        /// <summary>
        /// A second activation while already active is ignored even with a different itemId, so the
        /// first item stays highlighted; deactivate first to switch items.
        /// </summary>
        private void ActivateInventoryHighlight(bool activate, string itemId)
        {
            if (activate && activate == isInventoryItemHighlighted)
                return;

            isInventoryItemHighlighted = activate;
            m_CurrentInventoryHighlightedItemId = itemId;

            if (activate)
            {
                m_CurrentInventoryHighlighter = FindInventoryHighlighterByItemId(itemId);

                if (m_CurrentInventoryHighlighter != null)
                    m_CurrentInventoryHighlighter.ActivateHighlight(true);

                // While active, every inventory slot change moves the highlight to wherever the
                // item now sits; the guard above keeps this subscription from being added twice.
                Player.Inventory.SlotChanged += OnSlotChangedHighlightUpdate;
            }
            else
            {
                if (m_CurrentInventoryHighlighter != null)
                    m_CurrentInventoryHighlighter.ActivateHighlight(false);

                Player.Inventory.SlotChanged -= OnSlotChangedHighlightUpdate;
            }
        }
        /// <summary>
        /// The slot index argument is ignored; the slot is searched again by item id on every
        /// change, and the old highlight is cleared first so only one slot stays lit.
        /// </summary>
        private void OnSlotChangedHighlightUpdate(int a)
        {
            if (!isInventoryItemHighlighted) return;

            if (m_CurrentInventoryHighlighter != null)
                m_CurrentInventoryHighlighter.ActivateHighlight(false);

            m_CurrentInventoryHighlighter = FindInventoryHighlighterByItemId(m_CurrentInventoryHighlightedItemId);

            if (m_CurrentInventoryHighlighter != null)
                m_CurrentInventoryHighlighter.ActivateHighlight(true);
        }

        private Highlighter FindInventoryHighlighterByItemId(string itemId)
        {
            // Only active slots are searched; the first slot whose ItemId matches wins, and null
            // is returned when no visible slot holds the item.
            var foundSlot = PlayerUIRoot.InventoryRoot.gameObject.GetComponentsInChildren<PlayerInventorySlotUI>().FirstOrDefault(slot => slot.ItemId == itemId);

            if (foundSlot != null)
                return foundSlot.SlotHighlighter;
            else
                return null;
        }

        /// <summary>
        /// Same guard and id-tracking pattern as the inventory highlight, but refreshed when the
        /// workshop fills its receipt section.
        /// </summary>
        private void ActivateRecieptHighlight(bool activate, string itemId)
        {
            if (activate && activate == isRecieptHighlighted)
                return;

            isRecieptHighlighted = activate;
            m_CurrentRecieptHighlightedItemId = itemId;

            if(activate)
            {
                m_CurrentRecieptHighlighter = FindRecieptHighlighterByItemId(itemId);

                if (m_CurrentRecieptHighlighter != null)
                    m_CurrentRecieptHighlighter.ActivateHighlight(true);

                // Without a workshop tab, the highlight is set once and never refreshed.
                if (WorkshopController != null)
                    WorkshopController.RecieptSectionFilled += OnRecieptsChangedHighlightUpdate;
            }
            else
            {
                if (m_CurrentRecieptHighlighter != null)
                    m_CurrentRecieptHighlighter.ActivateHighlight(false);

                if (WorkshopController != null)
                    WorkshopController.RecieptSectionFilled -= OnRecieptsChangedHighlightUpdate;
            }
        }

        private void OnRecieptsChangedHighlightUpdate()
        {
            if (!isRecieptHighlighted) return;

            if (m_CurrentRecieptHighlighter != null)
                m_CurrentRecieptHighlighter.ActivateHighlight(false);

            m_CurrentRecieptHighlighter = FindRecieptHighlighterByItemId(m_CurrentRecieptHighlightedItemId);

            if (m_CurrentRecieptHighlighter != null)
                m_CurrentRecieptHighlighter.ActivateHighlight(true);
        }

        private Highlighter FindRecieptHighlighterByItemId(string itemId)
        {
            // Null when there is no workshop tab or no current receipt icon with this id.
            var reciept = WorkshopController != null ? WorkshopController.CurrentRecieptIcons.FirstOrDefault(rec => rec.RecieptId == itemId) : null;

            if (reciept != null)
                return reciept.RecieptHighlighter;
            else
                return null;
        }

        /// <summary>
        /// Activation adds an entry only if none exists for the element; deactivation switches the
        /// entry's Shining off before removing it, so nothing stays lit.
        /// </summary>
        private void ChangeNetObjectsList(bool isActive, HighlightedElement element)
        {
            if (isActive)
            {
                if (HighlightedNetObjects.Any(obj => obj.elementType == element))
                    return;

                var newObj = new NetObjectHighlighted(this, element);
                HighlightedNetObjects.Add(newObj);
                newObj.ActivateNetObjectHighlight(isActive);
            }
            else
            {
                var foundObj = HighlightedNetObjects.FirstOrDefault(hobj => hobj.elementType == element);
                if (foundObj != null)
                {
                    foundObj.ActivateNetObjectHighlight(isActive);
                    HighlightedNetObjects.Remove(foundObj);
                }
            }
        }

        /// <summary>
        /// Only objects carrying a Shining are registered; every active request is then notified so
        /// one waiting for this object can light it.
        /// </summary>
        private void OnNetObjectInitialized(NetIdentity identity)
        {
            if (identity == null) return;

            if (identity.GetComponent<Shining>() != null)
            {
                FillHighlightedNetObjects(identity);
                OnShinersChanged();
            }
        }

        /// <summary>
        /// Names are tested in this order and the first match wins; Contains is case-sensitive, and
        /// a name matching none of them is ignored. A Campfire must also have a Burner.
        /// </summary>
        private void FillHighlightedNetObjects(NetIdentity identity)
        {
            var shining = identity.GetComponent<Shining>();
            if (shining.gameObject.name.Contains("ChestWithTents"))
                m_highlightedNetObjects[HighlightedElement.ChestWithTents] = shining;
            else if (shining.gameObject.name.Contains("Hatch"))
                m_highlightedNetObjects[HighlightedElement.Hatch] = shining;
            else if (shining.gameObject.name.Contains("alaskamap"))
                m_highlightedNetObjects[HighlightedElement.Alaskamap] = shining;
            else if (shining.GetComponent<Burner>() != null && shining.gameObject.name.Contains("Campfire"))
                m_highlightedNetObjects[HighlightedElement.CampfireBuilding] = shining;
            else if (shining.gameObject.name.Contains("Shelter"))
                StartCoroutine(ExecuteAfterInit(HighlightedElement.ShelterBuilding, identity, () =>
                {
                    m_highlightedNetObjects[HighlightedElement.ShelterBuilding] = shining;
                    // This runs after OnShinersChanged has already been called, so the matching
                    // request is refreshed here directly.
                    HighlightedNetObjects.FirstOrDefault(hno => hno.elementType == HighlightedElement.ShelterBuilding)?.OnObjectChanges();
                }));
            else if (shining.gameObject.name.Contains("Workshop"))
                StartCoroutine(ExecuteAfterInit(HighlightedElement.WorkshopBuilding, identity, () =>
                {
                    m_highlightedNetObjects[HighlightedElement.WorkshopBuilding] = shining;
                    HighlightedNetObjects.FirstOrDefault(hno => hno.elementType == HighlightedElement.WorkshopBuilding)?.OnObjectChanges();
                }));
        }

         /// <summary>
         /// Waits one frame at a time until the player's shelter or workshop info has a valid UID,
         /// stopping if the object is destroyed meanwhile; result runs only when that UID equals
         /// the object's, so buildings that are not the player's are never registered.
         /// </summary>
         private IEnumerator ExecuteAfterInit(HighlightedElement element, NetIdentity identity, System.Action result)
        {
            KeyValueStorage.UID wantedUID = KeyValueStorage.UID.Invalid;
            if (element == HighlightedElement.ShelterBuilding)
            {
                while (Player.Buildings.ShelterInfo == null || !Player.Buildings.ShelterInfo.UID.IsValid)
                {
                    yield return null;
                    if (identity == null)
                        yield break;
                }
                wantedUID = Player.Buildings.ShelterInfo.UID;
            }
            else if (element == HighlightedElement.WorkshopBuilding)
            {
                while (Player.Buildings.WorkshopInfo == null || !Player.Buildings.WorkshopInfo.UID.IsValid)
                {
                    yield return null;

                    if (identity == null)
                        yield break;
                }
                wantedUID = Player.Buildings.WorkshopInfo.UID;
            }

            if (wantedUID == identity.UID)
                result();
        }

        /// <summary>
        /// Lets each active request look up its element's Shining again after the map changed.
        /// </summary>
        private void OnShinersChanged()
        {
            foreach (var hobj in HighlightedNetObjects)
                hobj.OnObjectChanges();
        }

        /// <summary>
        /// Uses the same guard as the other highlights, but the skill highlighter is found only
        /// once at activation and is not refreshed afterwards.
        /// </summary>
        private void ActivateSkillHighlight(bool activate, string skillId)
        {
            if (activate && activate == isSkillHighlighted)
                return;

            isSkillHighlighted = activate;
            m_CurrentSkillId = skillId;

            if (activate)
            {
                m_CurrentSkillHighlighter = FindSkillHighlighterById(skillId);

                if (m_CurrentSkillHighlighter != null)
                    m_CurrentSkillHighlighter.ActivateHighlight(true);
            }
            else
            {
                if (m_CurrentSkillHighlighter != null)
                    m_CurrentSkillHighlighter.ActivateHighlight(false);
            }
        }

        private Highlighter FindSkillHighlighterById(string skillId)
        {
            // Null when there is no shelter tab or no skill selectable whose skill id matches.
            var skill = ShelterController != null ? ShelterController.AllSkillSelectables.FirstOrDefault(skillSel => skillSel.Skill.id == skillId) : null;

            if (skill != null)
                return skill.SkillHighlighter;
            else
                return null;
        }

    }
}
