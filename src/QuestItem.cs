using UnityEngine;
using UnityEngine.UI;

public class QuestItem : MonoBehaviour
{
    [SerializeField] private Image itemIcon;
    [SerializeField] private Text countText;

    public Item item;

    public void SetItem(Item _item)
    {
        item = _item;

        itemIcon.sprite = Item.Icon(item.id);
        itemIcon.enabled = true;

        // The count label shows only for stacks above one, though its text is set every time.
        countText.enabled = (item.Count > 1);
        countText.text = item.Count.ToString();
    }

    /// <summary>
    /// Hides icon and count for an empty slot; SetItem sets the sprite and count and enables
    /// the icon again.
    /// </summary>
    public void SetEmpty()
    {
        itemIcon.enabled = false;
        countText.enabled = false;
    }
}
