/*
 * Shows the selected recipe and crafts it. Open stores the player, a function giving the workshop
 * level, the selection root and the workshop; RefreshInfo and StartCraft read these, so Open must
 * come first. RefreshInfo records the recipe id and redraws the panel. StartCraft runs the fill
 * coroutine, after which the craft is requested and the panel redrawn. CantCraftReason serves both
 * the panel's warning and the check made before a craft starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    /// <summary>
    /// Details of the selected recipe (item, required ingredients, why it can't be crafted) and
    /// its craft: a fill over the craft time while selection is blocked, then CraftSystem.AuthCraft
    /// from the workshop's and the player's inventories (the workshop's only for its owner).
    /// </summary>
    public class WorkshopRecieptInfoSection : MonoBehaviour
    {
        [SerializeField]
        private WorkshopIngredientIcon m_IngredientPrefab;

        [SerializeField]
        private Image m_Icon;

        [SerializeField]
        private Text m_Title;

        [SerializeField]
        private Text m_Description;

        [SerializeField]
        private RectTransform m_IngredientsRoot;

        [SerializeField]
        private GameObject m_RedGradient;

        [SerializeField]
        private Text m_CantCraftText;

        [SerializeField]
        private Image m_CraftFill;

        [SerializeField]
        private float m_CraftTime = 1f;

        private readonly List<WorkshopIngredientIcon> m_Ingredients = new List<WorkshopIngredientIcon>();

        private Player m_Player;
        /// <summary>
        /// A function rather than a number, so each check reads the workshop's current level.
        /// </summary>
        private Func<int> m_WorkshopLevel;
        private SelectableRootPlayerUIBehaviour m_Root;
        private IBuilding m_Workshop;
        /// <summary>
        /// The running craft coroutine, or null; StartCraft allows only one at a time.
        /// </summary>
        private Coroutine m_CraftProcess;

        public string CurrentRecieptId { get; private set; }

        private IInventory[] Inventories
        {
            get
            {
                // The workshop's inventory is included, and listed first, only when the player
                // owns the workshop. Otherwise only the player's inventory is used.
                return m_Workshop != null && m_Workshop.OwnerUID == m_Player.UID
                    ? new IInventory[] { m_Workshop.Inventory, m_Player.Inventory }
                    : new IInventory[] { m_Player.Inventory };
            }
        }

        public void Open(Player player, Func<int> workshopLevel, SelectableRootPlayerUIBehaviour root, IBuilding workshop)
        {
            m_Player = player;
            m_WorkshopLevel = workshopLevel;
            m_Root = root;
            m_Workshop = workshop;
        }

        public void RefreshInfo(WorkshopRecieptIcon icon)
        {
            CurrentRecieptId = icon.RecieptId;
            RefreshCurrentInfo();
        }

        public void RefreshCurrentInfo()
        {
            // No recipe has been selected yet, so there is nothing to show.
            if (string.IsNullOrEmpty(CurrentRecieptId))
                return;

            foreach (WorkshopIngredientIcon ingredient in m_Ingredients)
                Destroy(ingredient.gameObject);
            m_Ingredients.Clear();

            foreach (RequiredIngredientSnapshot required in m_Player.CraftSystem.RequiredItems(CurrentRecieptId, Inventories))
            {
                WorkshopIngredientIcon ingredient = Instantiate(m_IngredientPrefab, m_IngredientsRoot);
                ingredient.Init(required);
                m_Ingredients.Add(ingredient);
            }

            m_Icon.sprite = Item.Icon(CurrentRecieptId);
            m_Title.text = Item.Title(CurrentRecieptId);
            m_Description.text = Item.Desc(CurrentRecieptId);

            // Checks the level, then the resources, then the inventory space, and gives the first
            // failing reason.
            string cantCraft = CantCraftReason();
            m_RedGradient.SetActive(cantCraft != null);
            m_CantCraftText.gameObject.SetActive(cantCraft != null);
            if (cantCraft != null)
                m_CantCraftText.text = cantCraft.T().ToUpper();
        }

        /// <summary>
        /// Ignored while a craft runs or when the recipe can't be crafted now.
        /// </summary>
        public void StartCraft()
        {
            if (m_CraftProcess != null || string.IsNullOrEmpty(CurrentRecieptId) || CantCraftReason() != null)
                return;

            m_CraftProcess = StartCoroutine(CraftProcess(CurrentRecieptId));
        }

        public void ResetCraftProcess()
        {
            if (m_CraftProcess != null)
                StopCoroutine(m_CraftProcess);
            m_CraftProcess = null;
            m_CraftFill.fillAmount = 0f;
            // m_Root is null until Open, so a reset before Open only clears the fill.
            if (m_Root != null)
                m_Root.BlockMoveSelection = false;
        }

        private IEnumerator CraftProcess(string recieptId)
        {
            m_Root.BlockMoveSelection = true;
            // The fill rises from 0 towards 1 over m_CraftTime seconds, one step per frame. With 1
            // second at 60 frames per second it takes about 60 frames.
            for (float time = 0f; time <= m_CraftTime; time += Time.deltaTime)
            {
                m_CraftFill.fillAmount = time / m_CraftTime;
                yield return null;
            }
            // The field is cleared before ResetCraftProcess so the reset doesn't stop this
            // coroutine, which still has to run the craft below. The reset then clears the fill
            // and unblocks selection.
            m_CraftProcess = null;
            ResetCraftProcess();

            // AuthCraft checks the resources again: the inventories may have changed meanwhile.
            m_Player.CraftSystem.AuthCraft(recieptId, Inventories);
            // Redraws with the inventories as they are after the craft.
            RefreshCurrentInfo();
        }

        /// <summary>
        /// The localization id of why the current recipe can't be crafted, or null if it can.
        /// </summary>
        private string CantCraftReason()
        {
            Reciept reciept = m_Player.CraftSystem.GetReciept(CurrentRecieptId);
            if (reciept.Level > m_WorkshopLevel())
                return "Interface:Workshop:LowLevel";
            if (!m_Player.CraftSystem.HasEnoughResources(CurrentRecieptId, Inventories))
                return "Interface:Building:Sleep:NoRes";
            if (!m_Player.CraftSystem.CanCraft(CurrentRecieptId, Inventories))
                return "Message:fullinventory";
            return null;
        }
    }
}
