/*
 * Drives the inventory's item hint panel, which shows the chosen item's icon, name, description,
 * durability, weapon attack range, food freshness and freezing, plus labels for the use button and
 * the drop-or-burner button. SetItem is the entry point: it fills each section, drops the previous
 * item's subscription, and keeps the food section live by subscribing to the new item's Changed
 * event. Showing or hiding the panel, its main content or the move-state root goes through
 * properties that also cross-fade every child graphic and raise InventoryHintContentActivated.
 * While an item is being moved, main content visibility is frozen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BrandNewUI
{
    public class PlayerInventoryHint : PlayerUIBehaviour
    {
        #region Events
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check even when nobody
        /// subscribes.
        /// </summary>
        public event Action<bool> InventoryHintContentActivated = active => { };
        #endregion

        #region Fields
        private readonly int m_InvModeAnimBool = Animator.StringToHash("IsInMode");
        private MaskableGraphic[] m_Graphics;

        /// <summary>
        /// True between the move-item activated and deactivated events. While it is set, writes to
        /// MainContentIsActive are ignored.
        /// </summary>
        private bool m_InMoveItemState;
        private Animator m_Animator;
        /// <summary>
        /// Item whose Changed event drives the food section. It is replaced only when SetItem gets
        /// a non-null item.
        /// </summary>
        private Item m_Item;

        [SerializeField] private GameObject m_RootForMoveState;
        [SerializeField] private GameObject m_MainContent;
        [SerializeField] private GameObject m_Gradient;

        [SerializeField] private Transform m_Triangle;

        [Header("Icon")]
        [SerializeField] private Image m_ItemIcon;

        [Header("Durability Fields")]
        [SerializeField] private GameObject m_Durability;
        [SerializeField] private Image m_DurabilityBack;
        [SerializeField] private Image m_DurabilityFill;
        [SerializeField] private Text m_DurabilityText;
        [SerializeField] private Color m_FullDurabilityColor;
        [SerializeField] private Color m_MiddleDurabilityColor;
        [SerializeField] private Color m_CriticalDurabilityColor;

        [Header("MainInfo")]
        [SerializeField] private Text m_ItemName;
        [SerializeField] private Text m_ItemDescription;
        [SerializeField] private Text m_CanBeText;
        [SerializeField] private GameObject m_CanBe;

        [Header("Stats")] [SerializeField] private Text m_AttackText;
        [SerializeField] private GameObject m_Attack;

        [SerializeField] private Text m_DeffenceText;
        [SerializeField] private GameObject m_Deffence;

        [SerializeField] private Text m_ColdResistText;
        [SerializeField] private GameObject m_ColdResist;

        [Header("FoodState")]
        [SerializeField] private Text m_FreshnessStateText;
        [SerializeField] private Image m_Freshness;
        [SerializeField] private Color m_FreshColor;
        [SerializeField] private Color m_SpoiledColor;
        [SerializeField] private Color m_RottenColor;
        [Space]
        [SerializeField] private Text m_TemperatureStateText;
        [SerializeField] private Image m_Temperature;
        [SerializeField] private Color m_FrozenColor;

        [Header("Buttons")]
        [SerializeField] private GameObject m_ButtonsRoot;
        [SerializeField] private GameObject m_AcceptButton;
        [SerializeField] private Text m_AcceptButtonText;
        [SerializeField] private GameObject m_DownButton;
        [SerializeField] private Text m_DownButtonText;
        [SerializeField] private GameObject m_UpButton;
        [SerializeField] private Text m_UpButtonText;
        #endregion

        #region Properties
        /// <summary>
        /// Each label is looked up through T() on every access rather than being cached.
        /// </summary>
        private string EquippableText { get { return "Interface:equippable".T().ToUpper(); } }
        private string UsableText { get { return "Can be used".T().ToUpper(); } }
        private string CookableText { get { return "Interface:cookable".T().ToUpper(); } }
        private string UseText { get { return "Options:Controls:Use".T(); } }
        private string DropText { get { return "Options:Controls:Drop".T(); } }
        private string RoastText { get { return "Interface:Burner:RoastItem".T(); } }
        private string SmeltText { get { return "Interface:Burner:SmeltItem".T(); } }
        private string AddFuelText { get { return "Dialog:Burner:Addfuel".T(); } }
        private string FreshFoodText { get { return "Spoilage:Fresh".T(); } }
        private string SpoiledFoodText { get { return "Spoilage:Spoiled".T(); } }
        private string RottenFoodText { get { return "Spoilage:Rotten".T(); } }
        private string FrozenFoodText { get { return "Spoilage:Frozen".T(); } }

        public RectTransform MainContentTransform { get { return m_MainContent.transform as RectTransform; } }
        /// <summary>
        /// Shows or hides the whole panel, then fades its graphics to match and reports whether
        /// main content is now visible in the hierarchy.
        /// </summary>
        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set
            {
                gameObject.SetActive(value);
                CrossFadeContent(value);
                InventoryHintContentUpdated();
            }
        }
        /// <summary>
        /// Toggles the item details part. It is skipped entirely during an item move, so neither
        /// the fade nor the event fires then.
        /// </summary>
        private bool MainContentIsActive
        {
            get
            {
                return m_MainContent.activeSelf;
            }
            set
            {
                if(m_InMoveItemState)
                    return;

                m_MainContent.SetActive(value);
                CrossFadeContent(value);
                InventoryHintContentUpdated();
            }
        }

        /// <summary>
        /// Toggled by the move-item handlers: hidden when a move starts, shown when it ends.
        /// </summary>
        private bool RootForMoveStateActive
        {
            get
            {
                return m_RootForMoveState.activeSelf;
            }
            set
            {
                m_RootForMoveState.SetActive(value);
                CrossFadeContent(value);
                InventoryHintContentUpdated();
            }
        }

        private MaskableGraphic[] Graphics
        {
            get
            {
                // Gathered once, on first use, with inactive children included. Graphics added to
                // the panel later are not faded.
                return m_Graphics ?? (m_Graphics = GetComponentsInChildren<MaskableGraphic>(true));
            }
        }

        private Animator Animator
        {
            get
            {
                // Found once in the parent chain and then cached.
                return m_Animator ?? (m_Animator = GetComponentInParent<Animator>());
            }
        }
        #endregion

        #region Unity methods
        void Start()
        {
            // Main content is hidden before the panel itself. The event fires after each step, and
            // the last one reports false because the panel is then inactive.
            MainContentIsActive = false;
            IsActive = false;
        }
        #endregion

        #region Methods
        protected override void OnInit()
        {
            // OnUninit mirrors these subscriptions and must stay in step with this list.
            PlayerUIRoot.InventoryRoot.MoveItemStateActivated += OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated += OnMoveItemStateDeactivated;

            Player.Inventory.SizeChanged += OnInventorySizeChanged;
            MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;

            // Each button's KeyHint gets the same mapping controller that the panel listens to.
            m_AcceptButton.GetComponent<KeyHint>().Init(MappingController);
            m_UpButton.GetComponent<KeyHint>().Init(MappingController);
            m_DownButton.GetComponent<KeyHint>().Init(MappingController);

            // Run once so the triangle order and the input mode match the current state instead of
            // waiting for the first event.
            OnInventorySizeChanged();
            OnCurrentInputDeviceChanged();
        }

        protected override void OnUpdate()
        { }

        protected override void OnUninit()
        {
            // If OnInit never ran, nothing was subscribed, so there is nothing to remove.
            if(!Initialized)
                return;

            PlayerUIRoot.InventoryRoot.MoveItemStateActivated -= OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated -= OnMoveItemStateDeactivated;

            Player.Inventory.SizeChanged -= OnInventorySizeChanged;
            MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
        }

        public void ActivateInventoryMode(bool active)
        {
            m_Gradient.SetActive(active);
        }

        public void ActivateDownUpHints(bool active)
        {
            m_DownButton.SetActive(active);
            m_UpButton.SetActive(active);
        }

        /// <summary>
        /// Replaces the shown item. A null item only hides main content and leaves the old
        /// reference in m_Item.
        /// </summary>
        public void SetItem(Item item, IInventoryUI inventory = null)
        {
            // Drops the old item's food subscription first, so a previous item can no longer
            // redraw this panel.
            if(m_Item != null)
            {
                m_Item.Changed -= SetOrUpdateFoodState;
            }
            if(item == null)
            {
                MainContentIsActive = false;
                return;
            }

            // Main content is shown before the fields are filled. During an item move this has no
            // effect and the content keeps its current visibility.
            MainContentIsActive = true;

            m_ItemIcon.sprite = Item.Icon(item.id);
            m_ItemName.text = Item.Title(item.id, true);
            m_ItemDescription.text = Item.Desc(item.id, false);

            SetDurability(item);
            SetCanBe(item);
            SetStats(item);
            SetButtons(item, inventory);

            // Subscribed after the other sections are filled, then drawn once so the food section
            // is correct immediately.
            m_Item = item;
            m_Item.Changed += SetOrUpdateFoodState;
            SetOrUpdateFoodState(m_Item);
        }

        /// <summary>
        /// Only armor, boots, weapons and chargables show the durability block, but its text, fill
        /// and colors are still written for every item.
        /// </summary>
        private void SetDurability(Item item)
        {
            switch (item.type)
            {
                case ItemType.Armor:
                case ItemType.Boots:
                case ItemType.Weapon:
                case ItemType.Chargable:
                    m_Durability.SetActive(true);
                    break;

                default:
                    m_Durability.SetActive(false);
                    break;
            }
            // Shown as whole numbers; for example, 70 of 100 reads "70/100".
            m_DurabilityText.text = string.Format("{0}/{1}", (int)item.health, (int)item.healthMax);
            var durabilityInPercents = (float)item.health / item.healthMax;
            Color durabilityColor;

            // Same bands as the slot bar: a ratio of 0.7 is full, 0.5 is middle, and 0.2 is
            // critical.
            if (durabilityInPercents >= 0.66f)
            {
                durabilityColor = m_FullDurabilityColor;
            }
            else if (durabilityInPercents >= 0.33f)
            {
                durabilityColor = m_MiddleDurabilityColor;
            }
            else
            {
                durabilityColor = m_CriticalDurabilityColor;
            }
            m_DurabilityFill.fillAmount = durabilityInPercents;
            m_DurabilityFill.color = durabilityColor;
            // Color is a struct, so lowering alpha on this copy leaves the fill untouched. The
            // background gets the same color at 40 percent opacity.
            durabilityColor.a = 0.4f;
            m_DurabilityBack.color = durabilityColor;
        }

        /// <summary>
        /// The can-be row is hidden for every item.
        /// </summary>
        private void SetCanBe(Item item)
        {
            m_CanBe.SetActive(false);
        }

        /// <summary>
        /// Stat rows are reset on each call and only weapons turn one back on, so defence and cold
        /// resist stay hidden for all item types.
        /// </summary>
        private void SetStats(Item item)
        {
            m_Attack.SetActive(false);
            m_Deffence.SetActive(false);
            m_ColdResist.SetActive(false);

            switch (item.type)
            {
                case ItemType.Weapon:
                    m_Attack.SetActive(true);

                    // Adds the player's stat to the weapon's own range. For example, stats of 2
                    // and 4 with a weapon range of 5 to 8 give "7-12".
                    var weaponDamageMin = Player.GetStat(StatType.DamageMin).value + Weapon.Info(item.id).min;
                    var weaponDamageMax = Player.GetStat(StatType.DamageMax).value + Weapon.Info(item.id).max;
                    m_AttackText.text = string.Format("{0}-{1}", weaponDamageMin, weaponDamageMax);
                    break;
            }
        }

        private void SetButtons(Item item, IInventoryUI inventory)
        {
            // While any window is open, the action buttons are hidden altogether.
            if(PlayerUIRoot.WindowsRoot.CurrentWindow != null)
            {
                m_ButtonsRoot.SetActive(false);
                return;
            }
            m_ButtonsRoot.SetActive(true);

            // For the equipment view, the up and down buttons are hidden while the rest of the
            // button row stays visible.
            if (inventory is EquipmentUIController)
            {
                m_UpButton.SetActive(false);
                m_DownButton.SetActive(false);
                return;
            }

            // The listed types get a Use label on the down button; every other type hides it.
            switch(item.type)
            {
                case ItemType.Consumable:
                case ItemType.Buildable:
                case ItemType.Helm:
                case ItemType.Armor:
                case ItemType.Arrow:
                case ItemType.Weapon:
                case ItemType.Boots:
                case ItemType.Tool:
                case ItemType.Chargable:
                    m_DownButtonText.text = UseText;
                    m_DownButton.SetActive(true);
                    break;

                default:
                    m_DownButton.SetActive(false);
                    break;
            }

            // The up button is always shown here. Its label defaults to Drop and changes only for
            // a burning burner that the player is using.
            m_UpButton.SetActive(true);
            if(Player.ActiveUsable != null && Player.ActiveUsable.GameObject != null)
            {
                var burner = Player.ActiveUsable.GameObject.GetComponent<Burner>();

                if(burner != null)
                {
                    // Labels are Roast for consumables, Smelt for Stone or Iron, and Add fuel
                    // otherwise. So non-consumable Wood at a burning burner reads Add fuel, while
                    // any item at an unlit burner reads Drop.
                    if(burner.CanBeRoasted(item) || item.id == "Wood")
                    {
                        if(burner.IsBurning)
                        {
                            if(item.type == ItemType.Consumable)
                            {
                                m_UpButtonText.text = RoastText;
                            }
                            else if(item.id == "Stone" || item.id == "Iron")
                            {
                                m_UpButtonText.text = SmeltText;
                            }
                            else
                            {
                                m_UpButtonText.text = AddFuelText;
                            }
                            
                            return;
                        }
                    }
                }

                // Reached when the active usable has no burner, the burner is unlit, or the item
                // is neither roastable nor Wood.
                m_UpButtonText.text = DropText;
            }
            else
            {
                m_UpButtonText.text = DropText;
            }
        }

        /// <summary>
        /// Runs from SetItem and on every Changed event of the current item.
        /// </summary>
        private void SetOrUpdateFoodState(Item item)
        {
            // Items without the Spoilable tag hide both freshness and temperature, even when
            // frozen.
            if (!item.ContainsTag(ItemTag.Spoilable))
            {
                m_Freshness.gameObject.SetActive(false);
                m_Temperature.gameObject.SetActive(false);
                return;
            }

            m_Freshness.gameObject.SetActive(true);

            switch (item.ItemSpoilageState)
            {
                case SpoilageState.Normal:
                    m_Freshness.color = m_FreshColor;
                    m_FreshnessStateText.text = FreshFoodText;
                    break;

                case SpoilageState.Spoiled:
                    m_Freshness.color = m_SpoiledColor;
                    m_FreshnessStateText.text = SpoiledFoodText;
                    break;

                case SpoilageState.Rotten:
                    m_Freshness.color = m_RottenColor;
                    m_FreshnessStateText.text = RottenFoodText;
                    break;

                // Any other spoilage state hides the freshness marker; the temperature check below
                // still runs.
                default:
                    m_Freshness.gameObject.SetActive(false);
                    break;
            }

            switch (item.ItemFreezingState)
            {
                // Only Frozen shows the temperature marker; every other freezing state hides it.
                case FreezingState.Frozen:
                    m_Temperature.gameObject.SetActive(true);
                    m_Temperature.color = m_FrozenColor;
                    m_TemperatureStateText.text = FrozenFoodText;
                    break;

                default:
                    m_Temperature.gameObject.SetActive(false);
                    break;
            }
        }

        private void CrossFadeContent(bool active)
        {
            foreach(var graphic in Graphics)
            {
                // Fades to full or zero alpha over 0.3 s, ignoring time scale. The callers set the
                // objects' active state separately.
                graphic.CrossFadeAlpha(active ? 1f : 0f, 0.3f, true);
            }
        }

        private void InventoryHintContentUpdated()
        {
            // Subscriber exceptions are caught and their messages logged, so a failing listener
            // cannot interrupt the toggle that raised the event.
            try
            {
                // Reports activeInHierarchy, so a hidden panel and hidden content both read false.
                InventoryHintContentActivated(m_MainContent.gameObject.activeInHierarchy);
            }
            catch(Exception exception)
            {
                Debug.LogError(exception.Message);
            }
        }
        #endregion

        #region EventHandlers
        private void OnInventorySizeChanged()
        {
            // Moves the triangle to the end of its parent's children, so it draws over the slots
            // that are rebuilt when the inventory size changes.
            m_Triangle.SetAsLastSibling();
        }

        private void OnMoveItemStateActivated(Item item)
        {
            // The flag is set before the move root is hidden, so MainContentIsActive writes are
            // blocked for the whole move.
            m_InMoveItemState = true;
            RootForMoveStateActive = false;
        }

        private void OnMoveItemStateDeactivated()
        {
            // The flag is cleared before the move root is shown again; after that, main content
            // can be toggled.
            m_InMoveItemState = false;
            RootForMoveStateActive = true;
        }

        private void OnCurrentInputDeviceChanged()
        {
            // A device change triggers ToggleInventoryMode only while the panel is open.
            if(IsActive)
            {
                PlayerUIRoot.InventoryRoot.ToggleInventoryMode();
            }
        }
        #endregion
    }
}
