/*
 * Shows one item's icon with a bar whose width is health over maximum health times the icon's
 * preferred width; 30 of 120 on a 64-wide icon gives 16. When a popup is attached, it also writes
 * the durability, rounded up, against the maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentCriticalItem : MonoBehaviour
{
    [SerializeField] private Image itemImage = null;
    [SerializeField] private RectTransform barRect = null;

    public Item item;
    public PopUpUIWindow popup;

    public void SetItem(Item _item)
    {
        item = _item;
        itemImage.sprite = Item.Icon(item.id);
        UpdateBar();
    }

    public void UpdateBar()
    {
        barRect.sizeDelta = new Vector2((float)item.health / item.healthMax * itemImage.preferredWidth, barRect.sizeDelta.y);

        if (popup != null)
        {
            popup.nameText.text = LocalizationSystem.GetInstance().GetText("Interface:durability").ToUpper() + ": " + Mathf.CeilToInt((float)item.health) + "/" + item.healthMax;
        }
    }
}
