/*
 * Drives the chest screen. On open it looks up the building for ObjectUID and fills the chest's
 * inventory slots and its lock, name and upgrade controls from it. It keeps them current through
 * the building's Upgraded event, player inventory changes and the inventory root's move-item
 * state. The upgrade button runs a timed fill that blocks Back until the building reports the
 * upgrade. The lock toggle and name field send commands through Player.SendCommand, and hovering
 * the upgrade or lock control fills a description panel. One mapping set handles Back while the
 * window is open, and another is active only while the name is being edited.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace BrandNewUI
{
    public class ChestWindow : InventoryUIController
    {
        [SerializeField] private OutlineSelectable   m_UpgradeButton;
        [SerializeField] private Image               m_UpgradeButtonFill;
        [SerializeField] private Toggle              m_LockToggle;
        [SerializeField] private Image               m_LockIcon;
        /// <summary>
        /// Seconds the upgrade button takes to fill before the upgrade command is sent;
        /// UpgradeChestCoroutine divides elapsed time by it.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField] private float m_UpgradeTime = 1;

        [SerializeField] private InputField m_InputField;
        [SerializeField] private OutlineSelectable m_InputFieldSelectable;
        [SerializeField] private Image             m_InputFieldIcon;

        [SerializeField] private KeyHint    m_SelectHint;
        [SerializeField] private KeyHint    m_BackHint;

        [Header("Description Fields")]
        [SerializeField] private GameObject          m_DescriptionRoot;
        [SerializeField] private Text                m_Title;
        [SerializeField] private Text                m_Description;
        [SerializeField] private Text                m_RequiredTitle;
        [SerializeField] private RectTransform       m_RequiredRoot;
        [SerializeField] private Text                m_Required;
        [SerializeField] private GameObject          m_RedGradient;

        [Header("Prefabs")]
        [SerializeField] private WorkshopIngredientIcon m_IngredientPrefab;

        /// <summary>
        /// Ingredient icons created for the current upgrade description; each RefreshDescription
        /// call destroys and clears them before building new ones.
        /// </summary>
        private List<WorkshopIngredientIcon> m_Ingredients = new List<WorkshopIngredientIcon>();

        private IBuilding    m_Building;
        private MappingSet   m_Mappings;
        /// <summary>
        /// m_BackMappings stays registered for as long as the window is open; m_InputFieldMappings
        /// is registered only from submitting the name field until Accept or Back, and
        /// OnWindowClosed drops it as well.
        /// </summary>
        private MappingSet   m_BackMappings;
        private MappingSet   m_InputFieldMappings;

        /// <summary>
        /// Last type drawn in the description panel, reused by OnPlayerInventorySlotChanged to
        /// redraw it with fresh ingredient counts; it stays None until the upgrade button or lock
        /// toggle is hovered.
        /// </summary>
        private DescriptionType m_CurrentDescriptionType = DescriptionType.None;

        private enum DescriptionType
        {
            None,
            Upgrade,
            Lock,
        }
        
        /// <summary>
        /// Subscribes each handler once at init; OnUninit removes the same set, so any handler
        /// added here needs a matching removal there.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            m_SelectHint.Init(MappingController);
            m_BackHint.Init(MappingController);
            
            m_UpgradeButton.Submited += UpgradeChest;
            m_LockToggle.Switched    += LockChest;

            m_UpgradeButton.CursorEntered += OnUpgradeSelected;
            m_LockToggle.CursorEntered    += OnLockSelected;

            // The parent root is optional; without one, selecting an inventory slot does not hide
            // the description.
            var parent = GetComponentInParent<CustomSelectableRoot>();
            if (parent != null)
            {
                parent.WasSelected += OnWasSelected;
            }

            m_InputFieldSelectable.Submited += OnInputFieldSubmited;
            m_InputFieldSelectable.Selected += OnInputFieldSelected;
            m_InputFieldSelectable.Deselected += OnInputFieldDeselected;

            PlayerUIRoot.InventoryRoot.MoveItemStateActivated += OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated += OnMoveItemStateDeactivated;

            Player.Inventory.SlotChanged += OnPlayerInventorySlotChanged;

            m_InputField.onValueChanged.AddListener(OnInputValueChanged);

            // While the name is being edited, Accept, Chat and LeftAction commit it, Back and
            // RightAction cancel, and the navigation, drop and use actions are bound to the no-op
            // callback.
            m_InputFieldMappings = new MappingSet(nameof(ChestWindow) + "_InputField", new Dictionary<InputAction, System.Action<InputKeyActionType>>
            {
                { InputAction.Back,          OnInputBack },
                { InputAction.Accept,        OnInputAccept },
                { InputAction.Chat,          OnInputAccept },
                { InputAction.LeftAction,    OnInputAccept },
                { InputAction.RightAction,   OnInputBack },
                { InputAction.Up,            m_EmptyCallback },
                { InputAction.Down,          m_EmptyCallback },
                { InputAction.Left,          m_EmptyCallback },
                { InputAction.Right,         m_EmptyCallback },
                { InputAction.AltLeft,       m_EmptyCallback },
                { InputAction.AltRight,      m_EmptyCallback },
                { InputAction.Drop,          m_EmptyCallback },
                { InputAction.Use,           m_EmptyCallback },
            });
            
            // Registered for the whole time the window is open, so Back closes it unless
            // BlockMoveSelection is set.
            m_BackMappings = new MappingSet(nameof(ChestWindow) + "_Back", new Dictionary<InputAction, System.Action<InputKeyActionType>>
            {
                { InputAction.Back,           OnBack },
            });
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            m_UpgradeButton.Submited -= UpgradeChest;
            m_LockToggle.Switched -= LockChest;

            m_UpgradeButton.CursorEntered -= OnUpgradeSelected;
            m_LockToggle.CursorEntered -= OnLockSelected;

            var parent = GetComponentInParent<CustomSelectableRoot>();
            if (parent != null)
            {
                parent.WasSelected -= OnWasSelected;
            }

            m_InputFieldSelectable.Submited -= OnInputFieldSubmited;
            m_InputFieldSelectable.Selected -= OnInputFieldSelected;
            m_InputFieldSelectable.Deselected -= OnInputFieldDeselected;

            PlayerUIRoot.InventoryRoot.MoveItemStateActivated -= OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated -= OnMoveItemStateDeactivated;

            Player.Inventory.SlotChanged -= OnPlayerInventorySlotChanged;

            m_InputField.onValueChanged.RemoveListener(OnInputValueChanged);
        }

        /// <summary>
        /// Looks up the building for the current ObjectUID on every open and subscribes to its
        /// Upgraded event; OnWindowClosed removes that subscription.
        /// </summary>
        protected override void OnWindowOpened()
        {
            base.OnWindowOpened();
            
            // The description panel starts hidden and appears only once the upgrade button or lock
            // toggle is hovered.
            m_DescriptionRoot.SetActive(false);

            MappingController.RegisterMapping(m_BackMappings);
            m_Building = Locator.ObjectCreator.Get<IBuilding>(ObjectUID);
            m_Building.Upgraded += OnBuildingUpgraded;
            UpdateChestView();
            
            // The opening sound plays only when the window is active in the scene hierarchy.
            if(gameObject.activeInHierarchy)
                AudioSystem.GetInstance().PlayOverlaySound("chest_sound");
        }

        protected override void OnWindowClosed()
        {
            base.OnWindowClosed();

            MappingController.UnregisterMapping(m_BackMappings);
            // The name-field mapping is dropped too, in case the window closes while the name is
            // being edited.
            MappingController.UnregisterMapping(m_InputFieldMappings);
            // m_Building is assigned only in OnWindowOpened, so it is null if the window closes
            // without having been opened.
            if (m_Building != null)
            {
                m_Building.Upgraded -= OnBuildingUpgraded;
            }
        }

        /// <summary>
        /// Sends the new lock state for this chest and shows or hides the lock icon right away,
        /// without waiting for the building to report the change; UpdateChestView later redraws the
        /// icon from the building.
        /// </summary>
        private void LockChest(bool isOn)
        {
            Player.SendCommand(new LockBuildingCmd()
            {
                Receiver = (uint)ObjectUID,
                Locked = isOn
            });

            m_LockIcon.gameObject.SetActive(isOn);
        }

        /// <summary>
        /// Does nothing if the player can't upgrade the current building; otherwise it starts the
        /// fill coroutine, which sends the upgrade command when the fill completes.
        /// </summary>
        private void UpgradeChest(CustomSelectable a)
        {
            if (!Player.Buildings.CanUpgradeCurrentBuilding())
            {
                return;
            }
            StartCoroutine(UpgradeChestCoroutine());
            
            if(gameObject.activeInHierarchy)
                AudioSystem.GetInstance().PlayOverlaySound("drum");
        }

        /// <summary>
        /// Fills the upgrade button over m_UpgradeTime seconds, then sends UpgradeBuildingCmd. The
        /// button is made non-interactable and BlockMoveSelection is set so Back can't close the
        /// window in the meantime; both are undone in OnBuildingUpgraded.
        /// </summary>
        IEnumerator UpgradeChestCoroutine()
        {
            float time = 0;
            m_UpgradeButtonFill.fillAmount = 0;
            m_UpgradeButton.Interactable = false;
            PlayerUIRoot.InventoryRoot.BlockMoveSelection = true;
            // Time advances by Time.deltaTime each frame, so the loop ends on the first frame
            // where elapsed time exceeds m_UpgradeTime; with 1 second at 60 fps that is about 61
            // frames.
            while (time <= m_UpgradeTime)
            {
                float timeValue = time / m_UpgradeTime;
                // Snaps the last few percent to full so the bar looks complete: with m_UpgradeTime
                // 1 and time 0.98, the ratio 0.98 exceeds 0.975 and the fill becomes 1.
                if (timeValue > 0.975f) timeValue = 1f;
                m_UpgradeButtonFill.fillAmount = timeValue;
                time += Time.deltaTime;
                yield return null;
            }

            Player.SendCommand(new UpgradeBuildingCmd()
            {
                Receiver = (uint)m_Building.uid,
                VisitorUID = Player.UID
            });
        }

        private void OnUpgradeSelected(CustomSelectable a)
        {
            RefreshDescription(DescriptionType.Upgrade);
        }

        private void OnLockSelected(CustomSelectable a)
        {
            RefreshDescription(DescriptionType.Lock);
        }

        
        /// <summary>
        /// Hides the description when selection moves to an inventory slot; other selectables leave
        /// it as it is.
        /// </summary>
        private void OnWasSelected(CustomSelectable selectable)
        {
            if (selectable == null) return;
            if (selectable.GetComponent<InventorySlotUI>() != null)
            {
                m_DescriptionRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Redraws the controls from m_Building and re-initialises every slot against it. It is
        /// called on open, after an upgrade, on inventory changes, after the move-item state ends
        /// and when name editing is cancelled.
        /// </summary>
        private void UpdateChestView()
        {
            if (m_Building == null) return;

            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
            
            // Only the owner may change the lock; other players see its state but can't toggle it.
            m_LockToggle.Interactable = m_Building.OwnerUID == Player.UID;
            m_LockToggle.SetState(m_Building.LockedForOrherPlayers);
            m_LockIcon.gameObject.SetActive(m_Building.LockedForOrherPlayers);
            // Overwrites any edited text with the stored name, which is how cancelling with Back
            // discards an unsent edit.
            m_InputField.text = m_Building.CustomName;

            // Each entry in m_Slots is cast to ShelterInventorySlot and re-initialised with its
            // index and the building.
            for (int i = 0; i < m_Slots.Count; i++)
            {
                (m_Slots[i] as ShelterInventorySlot).Init(i, 9, 6, m_Building);
            }

            // Instantly dims the upgrade button to 0.2 alpha (duration 0) when this building can't
            // be upgraded, but leaves it clickable; UpgradeChest makes its own check.
            m_UpgradeButton.CrossFadeAlpha(Player.Buildings.CanUpgrade(m_Building) ? 1f : 0.2f, 0);
            
            // The lock and upgrade controls are hidden entirely when the building's owner UID is
            // not valid.
            m_LockToggle.gameObject.SetActive(m_Building.OwnerUID.IsValid);
            m_UpgradeButton.gameObject.SetActive(m_Building.OwnerUID.IsValid);
        }
        
        /// <summary>
        /// Rebuilds the panel for the given type: destroys the old ingredient icons, hides the
        /// requirement line and red gradient, then fills the title, text and requirements. None
        /// returns before anything changes, so the panel and m_CurrentDescriptionType keep their
        /// previous state.
        /// </summary>
        private void RefreshDescription(DescriptionType type)
        {
            if (type == DescriptionType.None)
            {
                return;
            }
            
            m_DescriptionRoot.SetActive(true);
            
            foreach (var i in m_Ingredients)
                Destroy(i.gameObject);
            m_Ingredients.Clear();

            m_Required.gameObject.SetActive(false);
            m_RequiredTitle.gameObject.SetActive(false);
            m_RedGradient.gameObject.SetActive(false);

            m_CurrentDescriptionType = type;
            switch (type)
            {
                case DescriptionType.Upgrade:
                {
                    // Levels 0 and 1 show the next level's text and costs; for example, level 1
                    // reads the Chest2 description key. Level 2 and above show the max-level text
                    // with the red gradient and no ingredients.
                    var newLevel = m_Building.Level;
                    if (newLevel < 2)
                    {
                        m_Title.text = $"Upgrade:Chest".T().ToUpper();
                        m_Description.text = $"Upgrade:Chest{newLevel + 1}_Desc".T();
                        m_RequiredTitle.gameObject.SetActive(true);
                        bool cantUpgrade = !(Player.Buildings.CanUpgradeCurrentBuilding());

                        // When the player can't upgrade, the red gradient and a no-resources line
                        // are shown, but the ingredient list below is still drawn.
                        if (cantUpgrade)
                        {
                            m_RedGradient.SetActive(true);
                            m_Required.gameObject.SetActive(true);
                            m_Required.text = "Interface:Building:Sleep:NoRes".T().ToUpper();
                        }

                        // Walks every ResourceType value and adds an icon only where the cost is
                        // positive, so a cost of zero adds nothing; each icon is built from the
                        // resource name, the amount and the player's inventory.
                        foreach (ResourceType resourceType in System.Enum.GetValues(typeof(ResourceType)))
                        {
                            int amount = m_Building.UpgradeCost.GetAmount(resourceType, Player);
                            if (amount > 0)
                            {
                                var ingredient = Instantiate(m_IngredientPrefab, m_RequiredRoot);
                                var ingredientStatus =
                                    new RequiredIngredientSnapshot(resourceType.ToString(), amount, Player.Inventory);
                                ingredient.Init(ingredientStatus);
                                m_Ingredients.Add(ingredient);
                            }
                        }
                    }
                    else
                    {
                        m_Title.text = $"Upgrade:ChestMax".T();
                        m_Description.text = $"Upgrade:ChestMax_Desc".T();
                        m_RedGradient.SetActive(true);
                    }

                    break;
                }

                
                case DescriptionType.Lock:
                {
                    m_Title.text = $"Interface:Lock".T().ToUpper();
                    m_Description.text = $"Interface:Building:Lock:Desc".T();
                    break;
                }
            }
        }
        
        private void OnBuildingOccupied()
        {
            Debug.Log(name + "Occupied".T());
        }

        /// <summary>
        /// Ends the upgrade started by UpgradeChestCoroutine. It refreshes the view and the upgrade
        /// description, then makes the button interactable again, clears the fill and releases
        /// BlockMoveSelection so Back works again.
        /// </summary>
        private void OnBuildingUpgraded()
        {
            UpdateChestView();
            RefreshDescription(DescriptionType.Upgrade);
            // If the player can't afford another upgrade, Select(false) is called on the upgrade
            // button.
            if (!m_Building.CanUpgradeBy(Player, Player.Inventory))
            {
                m_UpgradeButton.Select(false);
            }
            
            m_UpgradeButton.Interactable = true;
            PlayerUIRoot.InventoryRoot.BlockMoveSelection = false;
            m_UpgradeButtonFill.fillAmount = 0;
        }

        
        #region Input Field

        /// <summary>
        /// Starts editing the name: activates the field, hides the empty-field icon and registers
        /// the editing mapping until Back or Accept removes it.
        /// </summary>
        private void OnInputFieldSubmited(CustomSelectable a)
        {
            m_InputField.ActivateInputField();
            m_InputFieldIcon.gameObject.SetActive(false);

            MappingController.RegisterMapping(m_InputFieldMappings);
        }

        /// <summary>
        /// The text field accepts input only while its selectable wrapper is selected.
        /// </summary>
        private void OnInputFieldSelected(CustomSelectable a)
        {
            m_InputField.interactable = true;
        }

        private void OnInputFieldDeselected(CustomSelectable a)
        {
            m_InputField.interactable = false;
        }

        /// <summary>
        /// Acts only on the press phase. Leaves editing without sending anything; UpdateChestView
        /// then resets the text to the building's stored name.
        /// </summary>
        private void OnInputBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
                return;

            MappingController.UnregisterMapping(m_InputFieldMappings);
            m_InputField.DeactivateInputField();
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
            
            UpdateChestView();
        }

        /// <summary>
        /// Acts only on the press phase. Leaves editing and sends the field text as the chest's new
        /// custom name; the field keeps the typed text.
        /// </summary>
        private void OnInputAccept(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
                return;

            MappingController.UnregisterMapping(m_InputFieldMappings);
            m_InputField.DeactivateInputField();
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
            Player.SendCommand(new ChangeCustomNameCmd()
            {
                Receiver = (uint)ObjectUID,
                Name = m_InputField.text
            });
        }
        #endregion
        
        /// <summary>
        /// Closes the window on a Back press unless the inventory root's BlockMoveSelection is set,
        /// as it is during an upgrade.
        /// </summary>
        private void OnBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
                return;

            if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
            {
                return;
            }

            Window.Close();
        }

        /// <summary>
        /// Entering the move-item state with an item disables every interactable selectable under
        /// the inventory root that isn't an inventory slot, so only slots stay pickable; a null
        /// item changes nothing.
        /// </summary>
        private void OnMoveItemStateActivated(Item item)
        {
            if (item == null) return;

            foreach (var selectable in PlayerUIRoot.InventoryRoot.Where(s => s.GetComponent<InventorySlotUI>() == null && s.Interactable))
            {
                selectable.Interactable = false;
            }
        }
        
        /// <summary>
        /// Re-enables every non-interactable, non-slot selectable, including ones that were
        /// disabled before the move began, so UpdateChestView runs afterwards to restore the
        /// owner-only lock toggle state.
        /// </summary>
        private void OnMoveItemStateDeactivated()
        {
            foreach (var selectable in PlayerUIRoot.InventoryRoot.Where(s => s.GetComponent<InventorySlotUI>() == null && !s.Interactable))
            {
                selectable.Interactable = true;
            }
            
            UpdateChestView();
        }
        
        /// <summary>
        /// A change to any slot of the player's inventory can change whether the upgrade is
        /// affordable, so the view is redrawn, and the description too if it is visible.
        /// </summary>
        private void OnPlayerInventorySlotChanged(int a)
        {
            UpdateChestView();
            if (m_DescriptionRoot.activeInHierarchy)
            {
                RefreshDescription(m_CurrentDescriptionType);
            }
        }
        /// <summary>
        /// Shows the empty-field icon only while the field holds no text.
        /// </summary>
        private void OnInputValueChanged(string text)
        {
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
        }
        
        /// <summary>
        /// No-op handler for the actions that m_InputFieldMappings ignores.
        /// </summary>
        private readonly System.Action<InputKeyActionType> m_EmptyCallback = a => { };
    }
}
