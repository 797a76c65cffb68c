/*
 * Keeps at most one durability indicator per equipment slot: weapon, armor and boots. Each
 * indicator is built from a prefab under this object. ShowItem maps the item's type to a slot
 * index, then either creates the indicator or, for the same item, redraws its bar. RemoveItem
 * destroys a slot's indicator only when it holds that item, and ClearCriticalItems empties every
 * slot. Other item types are logged and ignored.
 */
using UnityEngine;

public class EquipmentCriticalController : MonoBehaviour
{
    [SerializeField] private EquipmentCriticalItem criticalItemPrefab = null;

    private CanvasGroup _canvasGroup = null;
    /// <summary>
    /// One entry per slot, indexed 0 weapon, 1 armor, 2 boots; null means the slot shows nothing.
    /// </summary>
    private EquipmentCriticalItem[] criticalItems = new EquipmentCriticalItem[3];

    void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetActive(bool active)
    {
        _canvasGroup.SetActive(active);
    }

    public void ShowItem(Item _item)
    {
        var itemType = 0;

        switch (_item.type)
        {
            case ItemType.Weapon:
                itemType = 0;
                break;
            case ItemType.Armor:
                itemType = 1;
                break;
            case ItemType.Boots:
                itemType = 2;
                break;
            default:
                Debug.Log("Equipment Critical Controller - Not Allowed Item Type! Breaking...");
                return;
        }

        if (criticalItems[itemType] == null)
        {
            EquipmentCriticalItem curCriticalItem = Instantiate(criticalItemPrefab);
            // Parented under this panel; scale is reset to one afterwards because reparenting
            // keeps the world transform.
            curCriticalItem.transform.SetParent(transform);
            curCriticalItem.transform.localScale = Vector3.one;
            curCriticalItem.SetItem(_item);
            criticalItems[itemType] = curCriticalItem;
        }
        else
        {
            // A different item already in the same slot is only logged, and the old indicator
            // stays until that item is removed.
            if (criticalItems[itemType].item == _item)
            {
                criticalItems[itemType].UpdateBar();
            }
            else
            {
                Debug.Log("Equipment Critical Controller - Error#1");
            }
        }
    }

    public void RemoveItem(Item _item)
    {
        var itemType = 0;

        switch (_item.type)
        {
            case ItemType.Weapon:
                itemType = 0;
                break;
            case ItemType.Armor:
                itemType = 1;
                break;
            case ItemType.Boots:
                itemType = 2;
                break;
            default:
                Debug.Log("Equipment Critical Controller - Not Allowed Item Type! Breaking...");
                return;
        }

        if (criticalItems[itemType] == null)
        {
            return;
        }
        else
        {
            // Only the item the slot was filled with is removed, so removing another item of the
            // same type leaves the indicator shown.
            if (criticalItems[itemType].item == _item )
            {
                Destroy(criticalItems[itemType].gameObject);
                criticalItems[itemType] = null;
            }
            else
            {
                Debug.Log("Equipment Critical Controller - Error#3");
            }
        }
    }

    public void ClearCriticalItems()
    {
        for (int i = 0; i < criticalItems.Length; i++)
        {
            // Empty slots are skipped; each filled one is destroyed and set to null, so ShowItem
            // builds a fresh one next time.
            if (criticalItems[i] != null)
            {
                Destroy(criticalItems[i].gameObject);
                criticalItems[i] = null;
            }
        }
    }
}
