/*
 * One category tab in the workshop. Clicking raises OnSelected with its category. SetSelected
 * colours the icon and shows the title only for the matching category. Hover tints the icon only
 * while the tab is not selected.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorkshopCraftCategory : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	WorkshopCategory m_CraftType = WorkshopCategory.Weapon;

	[SerializeField]
	private Image m_Icon;

	[SerializeField]
	private Text m_Title;

	[SerializeField]
	private Color m_SelectedColor;

	/// <summary>
	/// Starts with an empty handler, so raising it needs no null check.
	/// </summary>
	public event Action<WorkshopCategory> OnSelected = (a) => { };
	bool m_Selected;

	public void SetSelected(WorkshopCategory type)
	{
		m_Selected = type == m_CraftType;
		m_Icon.color = m_Selected ? m_SelectedColor : Color.white;
		m_Title.gameObject.SetActive(type==m_CraftType);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		OnSelected(m_CraftType);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (!m_Selected)
		{
			m_Icon.color = Color.white;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!m_Selected)
		{
			m_Icon.color = m_SelectedColor;
		}
	}
}
