/*
 * Base for UI slots: holds a serialized item type and offers virtual hooks whose defaults return
 * the stack unchanged, -1 as the slot id and an empty item id, for subclasses to override.
 */
using UnityEngine;

public class BaseUI_Slot : MonoBehaviour
{
  [SerializeField]
  private ItemType currentItemType = ItemType.None;

  public ItemType CurrentItemType
  {
    get
    {
      return this.currentItemType;
    }
    set
    {
      this.currentItemType = value;
    }
  }

  public virtual System.Collections.Stack SetItem(System.Collections.Stack itemObjectStack)
  {
    return itemObjectStack;
  }

  public virtual int GetSlotId()
  {
    return -1;
  }

  public virtual string GetItemId()
  {
    return string.Empty;
  }
}
