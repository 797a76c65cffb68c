/*
 * Builds and rebuilds the workshop's recipe grid for one crafting category at a time. Open stores
 * the player, selection root, level source and optional building, and hooks the tab buttons. A tab
 * choice, Refresh, RefreshToDefault, NextTab or PreviousTab then goes through TabSelected to
 * FillReciepts. FillReciepts returns the previous icons to their pools, takes a pooled icon for
 * each recipe and pads the grid with empty cells. Icon selection, hover and submit are forwarded
 * as this section's own events, and the last selected recipe is remembered so it can be selected
 * again after a rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class WorkshopRecieptsSection : MonoBehaviour, IEnumerable<GameObject>
    {
        [SerializeField]
        private WorkshopCategory           m_DefaultCraftingCategory;

        /// <summary>
        /// Holds the category most recently passed to TabSelected; Refresh rebuilds it, and NextTab
        /// and PreviousTab step from its numeric value.
        /// </summary>
        private WorkshopCategory           m_CurrentCraftingCategory;

        [SerializeField]
        [Header("Prefabs")]
        private WorkshopRecieptIcon        m_RecieptIconPrefab;

        [SerializeField]
        private GameObject                 m_EmptyRecieptPrefab;

        [Header("References")]
        [SerializeField]
        private GridLayoutGroup            m_RecieptsLayout;

        [SerializeField]
        private WorkshopCraftCategory[]    m_CraftTabs;

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nobody subscribes.
        /// </summary>
        public event Action<WorkshopRecieptIcon>    OnRecieptSelected    = delegate { };
        public event Action<WorkshopRecieptIcon>    OnRecieptUsed        = delegate { };
        public event Action                         RecieptsSectionFilled = delegate { };

        private Transform           m_RecieptLayoutParent;

        private CustomSelectableRoot            m_Root;
        private Player                          m_Player;

        private Func<int>                       m_WorkshopLevel;

        /// <summary>
        /// Smallest number of grid cells shown; FillReciepts fills any shortfall with empty cells.
        /// </summary>
        private const int                       MinRecieptsCount = 36;

        /// <summary>
        /// Icons and empty cells on screen now; they belong to this section until Clear pushes them
        /// back to their pools.
        /// </summary>
        private List<WorkshopRecieptIcon>       m_CreatedRecieptIcons = new List<WorkshopRecieptIcon>();
        private List<Transform>                 m_CreatedEmptyReciepts = new List<Transform>();

        private Pool<WorkshopRecieptIcon>       m_RecieptIconsPool;
        private Pool<Transform>                m_RecieptEmptyIconsPool;

        /// <summary>
        /// Looks up the grid's Transform once and caches it; icons and empty cells are popped under
        /// it.
        /// </summary>
        private Transform           RecieptLayoutParent
        {
            get
            {
                if (m_RecieptLayoutParent == null)
                {
                    m_RecieptLayoutParent = m_RecieptsLayout.GetComponent<Transform>();
                }
                return m_RecieptLayoutParent;
            }
        }
        /// <summary>
        /// The pool is created on first use, so the prefab fields only need to be set before the
        /// first fill.
        /// </summary>
        private Pool<WorkshopRecieptIcon>       RecieptIconsPool
        {
            get
            {
                if (m_RecieptIconsPool == null)
                {
                    m_RecieptIconsPool = new Pool<WorkshopRecieptIcon>(84, m_RecieptIconPrefab);
                }
                return m_RecieptIconsPool;
            }
        }
        private Pool<Transform>                RecieptEmptyIconsPool
        {
            get
            {
                if (m_RecieptEmptyIconsPool == null)
                {
                    m_RecieptEmptyIconsPool = new Pool<Transform>(MinRecieptsCount, m_EmptyRecieptPrefab.transform);
                }
                return m_RecieptEmptyIconsPool;
            }
        }

        public IEnumerable<WorkshopRecieptIcon> RecieptIcons => m_CreatedRecieptIcons;

        private Reciept               m_LastReciept;
        private CustomSelectable      m_LastRecieptSelectable;
        
        private IBuilding             m_WorkshopBuilding;

        /// <summary>
        /// Must be called before any refresh, because FillReciepts reads the player and the level
        /// function stored here. The building is optional; it is used only when the player owns it.
        /// </summary>
        public void Open(Player player, CustomSelectableRoot root, Func<int> workshopLvl,IBuilding building = null)
        {
            m_Player = player;
            m_Root = root;
            m_WorkshopLevel = workshopLvl;
            m_WorkshopBuilding = building;

            foreach (var tab in m_CraftTabs)
            {
                tab.OnSelected += OnTabSelected;
            }
        }
        /// <summary>
        /// Unhooks the same tab handler that Open attached, so a closed section no longer reacts to
        /// tab clicks.
        /// </summary>
        public void Close()
        {
            foreach (var tab in m_CraftTabs)
            {
                tab.OnSelected -= OnTabSelected;
            }
        }
        public void RefreshToDefault(bool selectFirst)
        {
            TabSelected(m_DefaultCraftingCategory,selectFirst);
        }
        public void Refresh(bool selectFirst = false)
        {
            TabSelected(m_CurrentCraftingCategory,selectFirst);
        }

        /// <summary>
        /// Recipes are shown in three groups, each kept in ascending level order: craftable now,
        /// unlocked but short of resources, then above the workshop level.
        /// </summary>
        private void FillReciepts(WorkshopCategory craftType, bool selectFirst)
        {
            if (m_Player == null)
            {
                Debug.LogWarning("Can't fill receipts in workshop UI, player is null");
                return;
            }

            // Empties the grid first, so icons from the previous category never stay next to the
            // new ones.
            Clear();

            int workshopLevel = m_WorkshopLevel();

            var craftedReciepts = new List<Reciept>();
            var allCorrectCategoryReciepts = new List<Reciept>();

	        switch(craftType)
	        {
	            case WorkshopCategory.All:
	                allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Weapon));
	                allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Armor));
	                allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Heal));
	                allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Trap));
	                allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Pet));
	                allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Tool));
                    break;
                case WorkshopCategory.Weapon:
                    allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Weapon));
                    break;
                case WorkshopCategory.Armor:
                    allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Armor));
                    break;
                case WorkshopCategory.Heal:
                    allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Heal));
                    break;
                case WorkshopCategory.Trap:
                    allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Trap));
                    break;
                case WorkshopCategory.Pet:
                    allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Pet));
                    break;
                case WorkshopCategory.Tool:
                    allCorrectCategoryReciepts.AddRange(m_Player.CraftSystem.GetRecieptsForCategory(CraftType.Tool));
                    break;
            }

	        // Sorting once here is enough, because each later Where keeps the order of its input.
	        allCorrectCategoryReciepts = allCorrectCategoryReciepts.OrderBy(r => r.Level).ToList();

            // When the player owns the given building, resources are counted across the building's
            // and the player's inventories; otherwise only the player's own resources are checked.
            craftedReciepts.AddRange(allCorrectCategoryReciepts.Where(r =>
                                                                          (m_WorkshopBuilding != null && m_WorkshopBuilding.OwnerUID == m_Player.UID ? m_Player.CraftSystem.HasEnoughResources(r.Id, m_WorkshopBuilding.Inventory, m_Player.Inventory) : m_Player.CraftSystem.HasEnoughResources(r.Id)) && r.Level <= workshopLevel)
                                            .ToList());

            allCorrectCategoryReciepts = allCorrectCategoryReciepts.Except(craftedReciepts).ToList();

            // The second group takes recipes the workshop level allows but the player cannot
            // afford yet.
            craftedReciepts.AddRange(allCorrectCategoryReciepts.Where(r => r.Level <= workshopLevel)
                                            .ToList());

            allCorrectCategoryReciepts = allCorrectCategoryReciepts.Except(craftedReciepts).ToList();


            // Whatever is left is above the workshop level and goes last.
            craftedReciepts.AddRange(allCorrectCategoryReciepts);

            foreach (Reciept reciept in craftedReciepts)
            {

                var recieptIcon = RecieptIconsPool.Pop(RecieptLayoutParent);
                // Passes the building inventory only under the same ownership test as the resource
                // check, so the icon sees the same stock the sort used.
                recieptIcon.Init(reciept,workshopLevel,m_Player,m_WorkshopBuilding != null && m_WorkshopBuilding.OwnerUID == m_Player.UID ? m_WorkshopBuilding.Inventory : null);
                if (!m_Player.Tutorial.Finished)
                {
                    TryAddtutorialComponent(recieptIcon);
                }
                recieptIcon.Selected += RecieptSelected;
                recieptIcon.CursorEntered += RecieptSelected;
                recieptIcon.Submited += RecieptUsed;

                // Points the remembered selectable at the new icon for the same recipe id, so
                // SelectLastReciept selects an icon that is in the grid now.
                if (m_LastReciept != null && reciept.Id == m_LastReciept.Id)
                {
                    m_LastRecieptSelectable = recieptIcon;
                }

                m_CreatedRecieptIcons.Add(recieptIcon);
            }
            // Pads to MinRecieptsCount, or otherwise completes the last row. For example, 10
            // recipes get 26 empty cells. With 40 recipes and a constraint count of 6, 40 % 6 = 4,
            // so 2 empty cells are added and the grid ends on a full row of 42.
            int needToCreate = 0;
            if (craftedReciepts.Count < MinRecieptsCount)
            {
                needToCreate = MinRecieptsCount - craftedReciepts.Count;
            }
            else if (craftedReciepts.Count % m_RecieptsLayout.constraintCount != 0)
            {
                needToCreate = m_RecieptsLayout.constraintCount - (craftedReciepts.Count % m_RecieptsLayout.constraintCount);
            }
            for (int i = 0; i < needToCreate; i++)
            {
                var trans = RecieptEmptyIconsPool.Pop(RecieptLayoutParent);
                trans.SetParent(m_RecieptsLayout.transform);
                m_CreatedEmptyReciepts.Add(trans);
            }

            // FirstOrDefault returns null when the category has no recipes, so the rebuild is
            // skipped then.
            m_CreatedRecieptIcons.FirstOrDefault()?.RequestRebuild();

            // Raised after every icon and empty cell is in place, but before any first icon is
            // selected.
            RecieptsSectionFilled();

            if (selectFirst)
            {
                var firstTransform = m_CreatedRecieptIcons.FirstOrDefault();
                if (firstTransform != null) firstTransform.Select(false);
            }
            

        }

        /// <summary>
        /// Adds the tutorial marker only to the icon whose recipe id matches the single hard-coded
        /// key; FillReciepts calls it only while the tutorial is unfinished.
        /// </summary>
        private void TryAddtutorialComponent(WorkshopRecieptIcon obj)
        {
            bool succeess = false;

            string key = obj.RecieptId;

            if (key == "StoneAxe")
            {
                succeess = true;
            }

            // A pooled icon keeps its marker, so one is added only if it has none; a marker left on
            // an icon now showing another recipe removes itself on its first selection.
            if (succeess && obj.GetComponent<TutorialUI.RecipeTutorialButton>() == null)
            {
                obj.gameObject.AddComponent<TutorialUI.RecipeTutorialButton>();
            }
        }

        /// <summary>
        /// Both selection and cursor hover arrive here. While the root blocks moving the selection,
        /// the call is ignored and the remembered recipe stays as it was.
        /// </summary>
        private void RecieptSelected(CustomSelectable selectable)
        {
            if (m_Root.BlockMoveSelection) return;

            m_LastRecieptSelectable = selectable;
            // A selectable that is not a recipe icon clears the remembered recipe, so
            // SelectLastReciept then does nothing.
            m_LastReciept = m_LastRecieptSelectable is WorkshopRecieptIcon ? ((WorkshopRecieptIcon)m_LastRecieptSelectable).Reciept : null;

            OnRecieptSelected(selectable as WorkshopRecieptIcon);
        }
        private void RecieptUsed(CustomSelectable selectable)
        {
            OnRecieptUsed(selectable as WorkshopRecieptIcon);
        }

        /// <summary>
        /// Needs both a remembered recipe and a selectable; if either is null, nothing is selected.
        /// </summary>
        public void SelectLastReciept()
        {
            if (m_LastReciept != null && m_LastRecieptSelectable != null)
            {
                m_LastRecieptSelectable.Select(false);
            }
        }

        /// <summary>
        /// Tab clicks, NextTab and PreviousTab always select the first icon of the new category.
        /// </summary>
        private void OnTabSelected(WorkshopCategory type)
        {
            TabSelected(type, true);
        }

        private void TabSelected(WorkshopCategory type, bool selectFirst)
        {
            m_CurrentCraftingCategory = type;

            // Every tab is told the new category, so each can update its own look.
            foreach (var tab in m_CraftTabs)
            {
                tab.SetSelected(type);
            }
            FillReciepts(type, selectFirst);
        }

        /// <summary>
        /// Treats the category's numeric value as a tab index and wraps past the end. With seven
        /// tabs, a value of 6 gives 7, which wraps to 0.
        /// </summary>
        public void NextTab()
        {
            int next = (int)m_CurrentCraftingCategory + 1;
            if (next >= m_CraftTabs.Length)
            {
                next = 0;
            }
            OnTabSelected((WorkshopCategory)next);

        }

        public void PreviousTab()
        {
            // Wraps below zero to the last tab index, which is the tab count minus 1.
            int previous = (int)m_CurrentCraftingCategory - 1;
            if (previous < 0)
            {
                previous = m_CraftTabs.Length - 1;
            }
            OnTabSelected((WorkshopCategory)previous);
        }

        /// <summary>
        /// Handlers are removed before each icon goes back to the pool; otherwise a reused icon
        /// would fire this section's handlers once for each time it had been filled.
        /// </summary>
        private void Clear()
        {
            foreach (var icon in m_CreatedRecieptIcons)
            {
                icon.Selected -= RecieptSelected;
                icon.CursorEntered -= RecieptSelected;
                icon.Submited -= RecieptUsed;
                RecieptIconsPool.Push(icon);
            }

            foreach (var empty in m_CreatedEmptyReciepts)
            {
                RecieptEmptyIconsPool.Push(empty);
            }

            m_CreatedEmptyReciepts.Clear();
            m_CreatedRecieptIcons.Clear();
        }

        #region IEnumerable

        /// <summary>
        /// Yields the game object of each icon in grid order. It reads the live list, so changing
        /// the grid during enumeration causes the list to throw.
        /// </summary>
        public IEnumerator<GameObject> GetEnumerator()
        {
            return m_CreatedRecieptIcons.Select(r => r.gameObject).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_CreatedRecieptIcons.Select(r => r.gameObject).GetEnumerator();
        }

        #endregion
    }
}
