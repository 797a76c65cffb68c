/*
 * Drives a kitchen crafting window. Opening it builds one entry per recipe of the kitchen's garden
 * system and marks each entry as cookable or not. A description panel shows either the selected
 * entry or the special-ingredients toggle. Submitting an entry runs a coroutine that fills the
 * entry's bar over m_CraftTime seconds, then removes the ingredients and adds the result inside an
 * inventory transaction. SetObjectUID must run before the window opens, because opening reads
 * m_Kitchen. While the window is open, inventory slot changes refresh the toggle, the panel and
 * every entry's interactable state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Blue;

namespace BrandNewUI
{
    public class AutoKitchenWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
    {
        [Header("Prefabs")]
        [SerializeField]
        private AutoKitchenReciept m_RecieptPrefab;

        [SerializeField]
        private WorkshopIngredientIcon m_IngredientPrefab;


        [Header("Main References")]
        [SerializeField]
        private RectTransform m_RecieptsRoot;

        [SerializeField]
        private Toggle m_Toggle;

        [SerializeField]
        private ScrollRect m_Scroll;

        [SerializeField]
        private ScrollToSelection m_ScrollToSelection;

        [SerializeField]
        private KeyHint[] m_Hints ;


        [Header("Description References")]
        [SerializeField]
        private GameObject m_DescriptionRoot;

        [SerializeField]
        private Image m_Icon;

        [SerializeField]
        private Text m_Title;

        [SerializeField]
        private Text m_Description;

        [SerializeField]
        private RectTransform m_IngredientsRoot;

        [SerializeField]
        private Image m_RedGradient;

        [SerializeField]
        private Text m_NotEnoughText;

        [SerializeField]
        private Text m_RequiredIngredientsTitle;


        [Header("Data")]
        [SerializeField]
        private string[] m_SpecialIngredientsIDs = new string[] { "Dill", "GreenOnion" };
        [SerializeField]
        private float m_CraftTime = 1f;

        private IWindow m_Window = null;
        private Kitchen m_Kitchen;
        /// <summary>
        /// Entries created on open; they are destroyed and unhooked on both open and close.
        /// </summary>
        private List<AutoKitchenReciept> m_Reciepts = new List<AutoKitchenReciept>();
        /// <summary>
        /// Icons in the description panel; they are destroyed before every redraw, so only one set
        /// exists at a time.
        /// </summary>
        private List<WorkshopIngredientIcon> m_CreatedIngredientIcons = new List<WorkshopIngredientIcon>();

        private MappingSet m_MainMappings;
        /// <summary>
        /// Recipe shown in the panel. Null means the toggle's description is showing, and
        /// OnSlotChanged relies on this to pick which panel to redraw.
        /// </summary>
        private KitchenRecipe m_CurrentReciept;

        public KeyValueStorage.UID ObjectUID { get; private set; }

        /// <summary>
        /// Counts the distinct special IDs the player holds at least one of, not the amounts: 3
        /// Dill and no GreenOnion gives 1.
        /// </summary>
        private int NumberOfSpecialIngredients
        {
            get
            {
                int specialIngredientsCount = 0;
                foreach (string id in m_SpecialIngredientsIDs)
                {
                    if (this.Player.Inventory.CountTotal(id) > 0)
                    {
                        specialIngredientsCount += 1;
                    }
                }
                return specialIngredientsCount;
            }
        }

        /// <summary>
        /// Looks up the IWindow component on first use and reuses it afterwards.
        /// </summary>
        private IWindow Window
        {
            get
            {
                if (m_Window == null)
                {
                    m_Window = GetComponent<IWindow>();
                }
                return m_Window;
            }
        }


        /// <summary>
        /// Resolves the kitchen for this UID; opening the window reads m_Kitchen, so this call must
        /// come first.
        /// </summary>
        public void SetObjectUID(KeyValueStorage.UID objectUID)
        {
            this.ObjectUID = objectUID;
            m_Kitchen = Locator.ObjectCreator.Get<Kitchen>(ObjectUID);
        }

        /// <summary>
        /// Hooks the window, the toggle and the key hints once, and prepares the Back mapping that
        /// is registered only while the window is open.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            foreach (KeyHint hint in m_Hints)
            {
                hint.Init(MappingController);
            }

            Window.Opened += OnWindowOpened;
            Window.Closed += OnWindowClosed;

            m_Toggle.CursorEntered += OnToggleSelected;

            // Reacts only to the Down phase, and does nothing while the inventory root blocks
            // selection moves.
            Action<InputKeyActionType> escapeAction = (type) =>
            {
                if (type != InputKeyActionType.Down)
                    return;

                if (this.PlayerUIRoot.InventoryRoot.BlockMoveSelection) return;
                Window.Close();
            };

            m_MainMappings = new MappingSet("AutoKitchen_Main",
                new Dictionary<InputAction, Action<InputKeyActionType>>
                {
                { InputAction.Back, escapeAction},
                });
        }

        /// <summary>
        /// Undoes only what OnInit hooked; the mappings and the inventory subscription are released
        /// in OnWindowClosed.
        /// </summary>
        protected override void OnUninit()
        {
            base.OnUninit();

            Window.Opened -= OnWindowOpened;
            Window.Closed -= OnWindowClosed;

            m_Toggle.CursorEntered -= OnToggleSelected;
        }

        private void OnWindowOpened()
        {
            // The panel stays hidden until an entry or the toggle is selected.
            m_DescriptionRoot.SetActive(false);

            // The toggle is usable only when at least one special ingredient is held.
            m_Toggle.Interactable = NumberOfSpecialIngredients > 0;

            // Entries left from an earlier opening are destroyed and unhooked before rebuilding,
            // so handlers do not pile up.
            foreach (AutoKitchenReciept r in m_Reciepts)
            {
                Destroy(r.gameObject);
                r.RecieptSelected -= OnRecieptSelected;
                r.RecieptSubmited -= OnRecieptSubmited;
            }
            m_Reciepts.Clear();

            foreach (var recipe in m_Kitchen.GardenController.GardenSystem.recipes)
            {
                var reciept = Instantiate(m_RecieptPrefab, m_RecieptsRoot);
                reciept.SetReciept(recipe);
                reciept.RecieptSelected += OnRecieptSelected;
                reciept.RecieptSubmited += OnRecieptSubmited;
                // An entry is disabled when CanCook fails, for example when an ingredient is
                // missing or there is no room for the result.
                reciept.Selectable.Interactable = CanCook(recipe);
                m_Reciepts.Add(reciept);
            }

            Root.RegisterMapping();
            MappingController.RegisterMapping(m_MainMappings);
            MappingController.SubscribeToValue(SubscribedValueType.Scroll, OnScroll);
            this.Player.Inventory.SlotChanged += OnSlotChanged;

            // The sound plays only when the window's object is active in the hierarchy.
            if (this.gameObject.activeInHierarchy)
            {
                Singleton<AudioSystem>.GetInstance().PlayOverlaySound("terminal_action");
            }
        }

        private void OnWindowClosed()
        {
            // Mirrors the opening steps, so a closed window keeps no entries, mappings or
            // inventory listener.
            foreach (AutoKitchenReciept r in m_Reciepts)
            {
                Destroy(r.gameObject);
                r.RecieptSelected -= OnRecieptSelected;
                r.RecieptSubmited -= OnRecieptSubmited;
            }

            m_Reciepts.Clear();
            Root.UnregisterMapping();
            MappingController.UnregisterMapping(m_MainMappings);
            MappingController.UnsubscribeToValue(SubscribedValueType.Scroll, OnScroll);
            this.Player.Inventory.SlotChanged -= OnSlotChanged;
        }

        protected override void OnUpdate()
        {

        }

        protected override void WasSelected(CustomSelectable s)
        {

        }

        /// <summary>
        /// Remembers the recipe so that slot changes and a finished cook can redraw its panel, then
        /// scrolls the list to the selection.
        /// </summary>
        private void OnRecieptSelected(KitchenRecipe rec)
        {
            m_CurrentReciept = rec;
            SetRecieptDesription(m_CurrentReciept);
            m_ScrollToSelection.ScrollToCurrentSelectable();
        }

        private void OnRecieptSubmited(AutoKitchenReciept rec)
        {
            Cook(rec);
        }

        /// <summary>
        /// Adds 0.3 of the input's y to the scrollbar value; y = 1 moves it by 0.3 of the full
        /// range.
        /// </summary>
        private void OnScroll(Vector2 direction)
        {
            m_Scroll.verticalScrollbar.value += direction.y * 0.3f;
        }

        /// <summary>
        /// The inventory changed, so the toggle, the visible panel and each entry's cookable state
        /// are all recomputed.
        /// </summary>
        private void OnSlotChanged(int i)
        {
            m_Toggle.Interactable = NumberOfSpecialIngredients > 0;

            if (m_DescriptionRoot.activeSelf)
            {
                if (m_CurrentReciept != null)
                {
                    SetRecieptDesription(m_CurrentReciept);
                }
                else // Toggle Chosen
                {
                    SetToggleDescription();
                }
            }


            foreach (AutoKitchenReciept r in m_Reciepts)
            {
                r.Selectable.Interactable = CanCook(r.Reciept);
            }

        }

        /// <summary>
        /// Clearing the current recipe marks the toggle panel as showing, so later slot changes
        /// redraw it and not a recipe.
        /// </summary>
        private void OnToggleSelected(CustomSelectable sel)
        {
            SetToggleDescription();
            m_CurrentReciept = null;
        }

        /// <summary>
        /// True when HasEnoughForCook holds and there is room. Room means CanFitAll accepts one
        /// result item, or some slot is empty or holds a stack whose id and count both equal one
        /// ingredient's. For example, a recipe needing 2 Corn counts a slot holding exactly 2 Corn,
        /// but not one holding 3.
        /// </summary>
        private bool CanCook(KitchenRecipe recipe)
        {
            bool canUseInventory = false;

            foreach (Item i in Player.Inventory)
            {
                if (i == null)
                {
                    canUseInventory = true;
                }
                else
                {
                    foreach (var ingr in recipe.items)
                    {
                        if (i.id == ingr.itemId && i.Count == ingr.count)
                        {
                            canUseInventory = true;
                        }
                    }
                }
            }

            return HasEnoughForCook(recipe) && (this.Player.Inventory.CanFitAll(new Item(recipe.id, 1)) || canUseInventory);
        }

        private void Cook(AutoKitchenReciept rec)
        {
            StartCoroutine(CookCoroutine(rec));
        }

        /// <summary>
        /// Refuses to start while the root blocks selection moves or the recipe can't be cooked.
        /// Otherwise it animates the bar and then applies the cook.
        /// </summary>
        private IEnumerator CookCoroutine(AutoKitchenReciept rec)
        {
            if (Root.BlockMoveSelection)
            {
                yield break;
            }

            if (!CanCook(rec.Reciept))
            {
                yield break;
            }

            // The recipe is captured when the bar starts so the result matches what was shown
            // then; this is the submitted recipe.
            var cashedReciept = rec.Reciept;

            // Fill is time divided by m_CraftTime: with m_CraftTime 1 and time 0.5 the bar is half
            // full. Above 0.98 it snaps to 1, so the last frame shows it full.
            float time = 0;
            rec.Fill.fillAmount = 0f;
            // Held for the whole fill and cleared before the inventory change.
            BlockMoveSelection = true;
            while (time <= m_CraftTime)
            {
                float progress = time / m_CraftTime;
                if (progress > 0.98f)
                    progress = 1f;

                rec.Fill.fillAmount = progress;
                time += Time.deltaTime;
                yield return null;
            }

            BlockMoveSelection = false;
            rec.Fill.fillAmount = 0f;

            // CanCook is checked again inside the transaction because the inventory can change
            // during the fill. If the check fails, nothing is removed or added.
            Player.Inventory.TryTransactionWithSelfSimple(()=>
            {
                if (!CanCook(cashedReciept)) return;

                Item newItem = null;

                // Recipe ids containing "Roasted" ignore the toggle, and their result keeps the
                // plain id.
                if (cashedReciept.id.Contains("Roasted"))
                {
                    newItem = new Item(cashedReciept.id, 1);
                }
                else
                {
                    // With the toggle on, one of each held special ingredient is removed and their
                    // count is appended to the id. For a recipe id Stew, holding both gives Stew2
                    // and holding one gives Stew1.
                    int specialIngredientsCount = m_Toggle.IsOn ? NumberOfSpecialIngredients : 0; // Only use ingredients if our toggle is on
                    if (specialIngredientsCount > 0)
                    {
                        foreach (string id in m_SpecialIngredientsIDs)
                        {
                            if (Player.Inventory.CountTotal(id) > 0)
                            {
                                Player.Inventory.AuthRemove(id, 1);
                            }
                        }
                        newItem = new Item(cashedReciept.id + specialIngredientsCount, 1);
                    }
                    else
                    {
                        newItem = new Item(cashedReciept.id, 1);
                    }
                }

                if (newItem != null)
                {
                    // Each ingredient's full count is removed before the result is added.
                    foreach (KitchenRecipeItem ingredient in cashedReciept.items)
                    {
                        Player.Inventory.AuthRemove(ingredient.itemId, ingredient.count);
                    }
                    Player.Inventory.AuthAdd(newItem);
                }
            });

            // Redraws the cooked recipe's panel so its icons and warning reflect the new
            // inventory.
            SetRecieptDesription(cashedReciept);
            yield break;
        }

        /// <summary>
        /// Shows one icon per special ID, each needing 1. The red gradient appears only when none
        /// is held, which matches the toggle's own rule.
        /// </summary>
        private void SetToggleDescription()
        {
            foreach (var ingr in m_CreatedIngredientIcons)
            {
                Destroy(ingr.gameObject);
            }
            m_CreatedIngredientIcons.Clear();
            m_DescriptionRoot.SetActive(true);

            m_NotEnoughText.gameObject.SetActive(false);
            m_Icon.gameObject.SetActive(false);
            m_RequiredIngredientsTitle.gameObject.SetActive(false);

            bool hasEnoughIngredients = false;
            foreach (string id in m_SpecialIngredientsIDs)
            {
                WorkshopIngredientIcon i = Instantiate(m_IngredientPrefab, m_IngredientsRoot);
                // Progress of at least 1 means this special ingredient is held.
                var ingr = new RequiredIngredientSnapshot(id, 1, new IInventory[] { this.Player.Inventory });
                i.Init(ingr);
                m_CreatedIngredientIcons.Add(i);
                if (ingr.Progress >= 1f)
                {
                    hasEnoughIngredients = true;
                }
            }
            m_RedGradient.gameObject.SetActive(!hasEnoughIngredients);

            m_Title.text = ("Interface:AutoKitchen:SpecialIngredientsTitle").T().ToUpper();
            m_Description.text = ("Interface:AutoKitchen:UseSpecialIngredients_Desc").T();
        }

        /// <summary>
        /// Rebuilds the icons and the warning with the same tests CanCook uses, written inline
        /// here. A null recipe leaves the panel untouched.
        /// </summary>
        private void SetRecieptDesription(KitchenRecipe reciept)
        {
            if (reciept == null)
                return;

            foreach (var ingr in m_CreatedIngredientIcons)
            {
                Destroy(ingr.gameObject);
            }
            m_CreatedIngredientIcons.Clear();

            foreach (var ingr in reciept.items)
            {
                WorkshopIngredientIcon i = Instantiate(m_IngredientPrefab, m_IngredientsRoot);
                i.Init(new RequiredIngredientSnapshot(ingr.itemId, ingr.count, new IInventory[] {this.Player.Inventory}));
                m_CreatedIngredientIcons.Add(i);
            }
            bool hasEnoughIngredients = HasEnoughForCook(reciept);
            bool canFit = this.Player.Inventory.CanFitAll(new Item(reciept.id, 1));
            // Same slot rule as in CanCook: an empty slot, or a stack exactly matching one
            // ingredient's id and count.
            bool canUseInventory = false;

            foreach (Item i in Player.Inventory)
            {
                if (i == null)
                {
                    canUseInventory = true;
                }
                else
                {
                    foreach (var ingr in reciept.items)
                    {
                        if (i.id == ingr.itemId && i.Count == ingr.count)
                        {
                            canUseInventory = true;
                        }
                    }
                }
            }

            // A missing ingredient takes precedence; the full-inventory text is set only when
            // everything is held but nothing has room.
            if (!hasEnoughIngredients)
            {
                m_NotEnoughText.text = "Interface:Building:Sleep:NoRes".T().ToUpper();
            }
            else if (!canFit && !canUseInventory)
            {
                m_NotEnoughText.text = "Message:fullinventory".T().ToUpper();
            }

            // Gradient and text share one condition, which is the negation of CanCook's test.
            m_RedGradient.gameObject.SetActive(!hasEnoughIngredients || !(canFit || canUseInventory));
            m_NotEnoughText.gameObject.SetActive(!hasEnoughIngredients || !(canFit || canUseInventory));
            m_Icon.gameObject.SetActive(true);
            m_RequiredIngredientsTitle.gameObject.SetActive(true);

            m_Icon.sprite = Item.Icon(reciept.id);
            m_Title.text = Item.Title(reciept.id);
            m_Description.text = Item.Desc(reciept.id);

            m_DescriptionRoot.SetActive(true);
        }

        /// <summary>
        /// True only when every ingredient's snapshot reports Progress of at least 1 against the
        /// player's inventory. A recipe with no items returns true.
        /// </summary>
        private bool HasEnoughForCook(KitchenRecipe reciept)
        {
            bool hasEnoughIngredients = true;
            foreach (var ingr in reciept.items)
            {
                if (new RequiredIngredientSnapshot(ingr.itemId, ingr.count, new IInventory[] { this.Player.Inventory }).Progress < 1f)
                {
                    hasEnoughIngredients = false;
                }
            }
            return hasEnoughIngredients;
        }
    }
}
