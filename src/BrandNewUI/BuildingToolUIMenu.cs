/*
 * Shows a building submenu with a description panel for the selected building button. The panel
 * shows the localized name and description, an already-built marker, and one ingredient icon for
 * each resource the primary cost needs. The panel is rebuilt on each selection, and also on each
 * player inventory slot change while the menu is active. While active, the menu also registers a
 * Build mapping that cancels it. The GameObject is shown and hidden together with the Active
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI {
	public class BuildingToolUIMenu : AbstractToolUIMenu
	{
		[Header("Description window references")]
		[SerializeField] private GameObject m_DescriptionRoot;
		[SerializeField] private Text m_NameText;
		[SerializeField] private Text m_DescriptionText;

		[Header("Already built icon")]
		[SerializeField] private GameObject m_AlreadyBuild;

		[Header("Preafabs")]
		[SerializeField] private WorkshopIngredientIcon m_IngredientPrefab;

		[Header("Reference")]
		[SerializeField] private GameObject m_RequiredGradient;
		[SerializeField] private RectTransform m_IngredientsRoot;
		[SerializeField] private Text m_RequiredTitle;
		[SerializeField] private GameObject m_RequiredDivider;


		private List<WorkshopIngredientIcon> m_Ingredients = new List<WorkshopIngredientIcon>();

		private IMappingSet m_Mappings;

	    public override void SetActive(bool value)
		{
			base.SetActive(value);
			// base.SetActive runs the activate or deactivate hooks before the GameObject is
			// toggled.
			gameObject.SetActive(value);
		}

        protected override void OnActivate()
		{
			base.OnActivate();

			// base.OnActivate returns early when not initialized; this repeated check also keeps
			// the inventory subscription and the extra mapping from being added.
			if (!Initialized)
				return;

			Player.Inventory.SlotChanged += SlotChanged;
		    MappingController.RegisterMapping(GetMappings());
		}

	    private IMappingSet GetMappings()
	    {
	        // Built once and cached, so RegisterMapping and UnregisterMapping receive the same
	        // instance.
	        if (m_Mappings == null)
	        {
	            m_Mappings = new MappingSet("BuildingToolUIMenu",
	                new Dictionary<InputAction, Action<InputKeyActionType>>
	                {
	                    {InputAction.Build, Cancel}
	                });
	        }

	        return m_Mappings;
	    }

	    protected override void OnDeactivated()
		{
			base.OnDeactivated();

			if (!Initialized)
				return;
            
			m_DescriptionRoot.SetActive(false);
			Player.Inventory.SlotChanged -= SlotChanged;
		    MappingController.UnregisterMapping(GetMappings());
        }

		private void SlotChanged(int a)
		{
			// Re-renders the current selection, so ingredient counts follow the inventory.
			UpdateView(CurrentSelectable);
		}

        protected override void WasSelected(CustomSelectable s)
        {
            base.WasSelected(s);
            UpdateView(s);
        }

		private void UpdateView(CustomSelectable s)
		{
            if (s == null)
                return;
            
            m_DescriptionRoot.SetActive(true);

			// Icons from the previous render are destroyed before new ones are made, so they do
			// not pile up.
			foreach (var ing in m_Ingredients)
			{
				Destroy(ing.gameObject);
			}
			m_Ingredients.Clear();

			m_RequiredTitle.gameObject.SetActive(false);
			m_RequiredDivider.SetActive(false);

            var buildingId = s.GetComponent<BuildingUIButton>().BuildingID;
			// Localization keys come from the ID; for example, "Workshop" gives
			// "Building:Workshop" for the name and "Building:Workshop_Desc" for the description.
			m_NameText.text = ("Building:" + buildingId).T ().ToUpper ();
			m_DescriptionText.text = ("Building:" + buildingId + "_Desc").T ();

			PlayerBuildings pb = Player.Buildings;
            bool isUnique = pb.IsUnique(buildingId);
            PlayerBuildingData build = pb.GetById (buildingId);
            // The marker shows only for a unique building that already exists and is not packed.
            bool active = (isUnique && build != null && !build.IsPacked);
            m_AlreadyBuild.SetActive (active);

			Cost cost = pb.GetPrimaryCost(buildingId);
			bool enable = false;
		    // For the Workshop, requirements are skipped once WorkshopInfo exists, so no
		    // ingredient icons appear.
		    var canBuild = buildingId != "Workshop" || Player.Buildings.WorkshopInfo == null;
            if (canBuild)
            {
                // Walks every ResourceType; only a positive amount makes an icon and reveals the
                // required title and divider.
                foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
                {
                    var amount = cost.GetAmount(type, Player);
                    if (amount > 0)
                    {
                        m_RequiredTitle.gameObject.SetActive(true);
                        m_RequiredDivider.SetActive(true);
                        var source = new RequiredIngredientSnapshot(
                            type.ToString(),
                            amount,
                            Player.Inventory);
                        var ing = Instantiate(m_IngredientPrefab, m_IngredientsRoot);
                        ing.Init(source);
                        m_Ingredients.Add(ing);
                        // Becomes true if any ingredient is short; for example, 5 needed and 3
                        // held.
                        enable |= source.TotalCount > source.CurrentCount;
                    }
                }
            }

            // The gradient shows when something is missing or the building is already built.
            m_RequiredGradient.SetActive(enable || active);
        }
	}
}
