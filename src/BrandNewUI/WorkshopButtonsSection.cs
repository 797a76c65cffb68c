/*
 * Fills the workshop's info panel for one of two buttons: packing up, or upgrading to the next
 * level. Refresh first destroys the ingredient icons from the previous call and hides the warning
 * parts. It then shows the pack-up text, the max-level text, or the next level's title and
 * description. In the last case it adds a warning when the player can't upgrade and one icon for
 * each resource the upgrade costs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    /// <summary>
    /// Info panel of the workshop's upgrade and pack-up buttons: the next level's cost, or what
    /// packing up does.
    /// </summary>
    public class WorkshopButtonsSection : PlayerUIBehaviour
    {
        public enum ButtonType
        {
            UpgradeButton,
            PackUpButton
        }

        private const int MaxLevel = 10;

        [SerializeField]
        private WorkshopIngredientIcon m_IngredientPrefab;

        [SerializeField]
        private Text m_Title;

        [SerializeField]
        private Text m_Description;

        [SerializeField]
        private RectTransform m_RequiredRoot;

        [SerializeField]
        private GameObject m_RedGradient;

        [SerializeField]
        private Text m_Required;

        /// <summary>
        /// The icons made by the last Refresh; each call destroys them before making new ones.
        /// </summary>
        private readonly List<WorkshopIngredientIcon> m_Ingredients = new List<WorkshopIngredientIcon>();

        public void Refresh(ButtonType type, Player player, IBuilding workshop)
        {
            foreach (WorkshopIngredientIcon ingredient in m_Ingredients)
                Destroy(ingredient.gameObject);
            m_Ingredients.Clear();
            m_RedGradient.SetActive(false);
            m_Required.gameObject.SetActive(false);

            if (type == ButtonType.PackUpButton)
            {
                m_Title.text = "Interface:Building:Fold".T().ToUpper();
                m_Description.text = "Tip:06".T();
                return;
            }

            // At or above MaxLevel the panel shows the max text with the red gradient and no cost
            // icons.
            if (workshop.Level >= MaxLevel)
            {
                m_Title.text = "Upgrade:WorkshopMax".T().ToUpper();
                m_Description.text = "Upgrade:WorkshopMax_Desc".T();
                m_RedGradient.SetActive(true);
                return;
            }

            // The ids use the next level: at level 3 they are "Upgrade:Workshop4" and
            // "Upgrade:Workshop4_Desc".
            m_Title.text = ("Upgrade:Workshop" + (workshop.Level + 1)).T().ToUpper();
            m_Description.text = ("Upgrade:Workshop" + (workshop.Level + 1) + "_Desc").T();

            // The cost icons below are listed whether or not the upgrade is affordable.
            if (!player.Buildings.CanUpgradeCurrentBuilding(player.Inventory, workshop.Inventory))
            {
                m_RedGradient.SetActive(true);
                m_Required.gameObject.SetActive(true);
                m_Required.text = "Interface:Building:Sleep:NoRes".T().ToUpper();
            }

            foreach (ResourceType resource in Enum.GetValues(typeof(ResourceType)))
            {
                int amount = workshop.UpgradeCost.GetAmount(resource, player);
                // Only resources with a positive amount get an icon.
                if (amount <= 0)
                    continue;
                WorkshopIngredientIcon ingredient = Instantiate(m_IngredientPrefab, m_RequiredRoot);
                ingredient.Init(new RequiredIngredientSnapshot(resource.ToString(), amount, player.Inventory, workshop.Inventory));
                m_Ingredients.Add(ingredient);
            }
        }

        protected override void OnInit()
        {
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnUninit()
        {
        }
    }
}
