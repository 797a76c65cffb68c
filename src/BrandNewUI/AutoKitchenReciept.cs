/*
 * Wraps an OutlineSelectable as a list entry for one KitchenRecipe. SetReciept fills the title and
 * icon from the recipe id. The selectable's Submited and Selected events are passed on as
 * RecieptSubmited, which carries this entry, and RecieptSelected, which carries the recipe.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class AutoKitchenReciept : MonoBehaviour
	{
		[SerializeField] private Text m_Title;
		[SerializeField] private Image m_Icon;
		[SerializeField] private OutlineSelectable m_Selectable;
		[SerializeField] private Image m_Fill;

		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check.
		/// </summary>
		public event System.Action<AutoKitchenReciept> RecieptSubmited = a => { };
		public event System.Action<KitchenRecipe> RecieptSelected = a => { };

		private KitchenRecipe m_Reciept;

		public KitchenRecipe Reciept
		{
			get { return m_Reciept; }
		}

		public OutlineSelectable Selectable
		{
			get { return m_Selectable; }
		}

		public Image Fill { get { return m_Fill; } }

		private void Start()
		{
			// Subscribed in Start and removed in OnDestroy, so the relay stays active for the
			// object's whole life, including while it is disabled.
			m_Selectable.Submited += OnSubmited;
			m_Selectable.Selected += OnSelected;
		}

		private void OnDestroy()
		{
			m_Selectable.Submited -= OnSubmited;
			m_Selectable.Selected -= OnSelected;
		}

		public void SetReciept(KitchenRecipe reciept)
		{
			m_Reciept = reciept;

			m_Title.text = Item.Title(m_Reciept.id, true);
			m_Icon.sprite = Item.Icon(m_Reciept.id);
		}

		private void OnSubmited(CustomSelectable a)
		{
			RecieptSubmited(this);
		}

		private void OnSelected(CustomSelectable a)
		{
			RecieptSelected(m_Reciept);
		}
	}
}
