/*
 * Toggles a backpack inventory panel. ClickBackpack opens it by resizing a drop zone to cover the
 * grid and then showing the grid. CloseBackpack shrinks the zone back to this icon's size and
 * hides the grid. isOpen keeps the two in step, so CloseBackpack does nothing when the panel is
 * already closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackpackIcon : MonoBehaviour
{
  public RectTransform backpackInventory;
  public Text myKey;
  public int backpackSlotsCount;
  private RectTransform backpackInventoryRect;
  private GridLayoutGroup backpackInventoryLayout;
  public RectTransform backpackZoneRect;
  private bool isOpen;

  private void Start()
  {
    this.backpackInventoryRect = this.backpackInventory.GetComponent<RectTransform>();
    this.backpackInventoryLayout = this.backpackInventory.GetComponent<GridLayoutGroup>();
  }

  public void ClickBackpack()
  {
    BackgroundSound.instance.PlaySound("MouseClick", 0.0f);
    if (!this.isOpen)
    {
      // Width fits the cells plus the gaps between them: 4 cells of 50 with spacing 5 give 4*50 +
      // 3*5 = 215. Height adds the grid's y offset to its height.
      this.backpackZoneRect.sizeDelta = new Vector2(this.backpackInventoryLayout.cellSize.x * this.backpackSlotsCount + this.backpackInventoryLayout.spacing.x * (this.backpackSlotsCount - 1), this.backpackInventoryRect.anchoredPosition.y + this.backpackInventoryRect.sizeDelta.y);
      this.backpackInventoryRect.gameObject.SetActive(true);
      this.isOpen = true;
    }
    else
      this.CloseBackpack();
  }

  public void CloseBackpack()
  {
    if (!this.isOpen)
      return;
    // Restores the zone to the icon's own size.
    this.backpackZoneRect.sizeDelta = this.GetComponent<RectTransform>().sizeDelta;
    this.backpackInventoryRect.gameObject.SetActive(false);
    this.isOpen = false;
  }
}
