/*
 * Shows one required ingredient's icon and count text, colouring the count with m_NotEnoughColor
 * when CurrentCount is below TotalCount.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkshopIngredientIcon : MonoBehaviour
{

	[SerializeField]
	private Image m_Icon;

	[SerializeField]
	private Text m_Count;

	[SerializeField]
	private Color m_NotEnoughColor;

	public void Init(RequiredIngredientSnapshot i)
	{
		m_Icon.sprite = Item.Icon(i.ItemId);
		m_Count.text = i.ToString();

		m_Count.color = i.CurrentCount < i.TotalCount ? m_NotEnoughColor : Color.white;
	}
}
