/*
 * A spice toggle in the kitchen window with its own hover and press tinting. Each color array is
 * indexed 0 for background, 1 for outline, 2 for item tint and 3 for the empty marker, so
 * normalColors and disabledColors need four entries. A completed click on an available spice flips
 * isActive, which AutoKitchen reads to count spices. SetAvailable enables or disables the toggle
 * and leaves it inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KitchenSpice : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
  private AutoKitchen kitchenWindow;
  public string id;
  public Image bg;
  public Image outline;
  public Image item;
  public Image empty;
  public Color[] normalColors;
  public Color[] hoverColors;
  public Color[] pressedColors;
  public Color[] disabledColors;
  private bool available;
  private bool pressed;
  private bool pointerIn;
  public bool isActive;

  private void Awake()
  {
    // Looked up in the parents, so the spice must sit under the AutoKitchen window.
    this.kitchenWindow = this.GetComponentInParent<AutoKitchen>();
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    this.pointerIn = true;
    if (!this.available || this.pressed)
      return;
    this.bg.color = this.hoverColors[0];
    this.outline.color = this.hoverColors[1];
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    this.pointerIn = false;
    if (!this.available || this.pressed)
      return;
    this.bg.color = this.normalColors[0];
    this.outline.color = this.normalColors[1];
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    this.pressed = true;
    if (!this.available)
      return;
    this.bg.color = this.pressedColors[0];
    this.outline.color = this.pressedColors[1];
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    // Runs on every release, including one with no matching press.
    this.kitchenWindow.RefreshCraftButton(0);
    if (!this.pressed)
      return;
    this.pressed = false;
    if (this.available)
    {
      if (this.pointerIn)
      {
        BackgroundSound.instance.PlaySound("MouseClick", 0.0f);
        this.bg.color = this.hoverColors[0];
        this.outline.color = this.hoverColors[1];
        this.isActive = !this.isActive;
        this.SetActivated(this.isActive);
      }
      else
      {
        this.bg.color = this.normalColors[0];
        this.outline.color = this.normalColors[1];
      }
    }
    else
    {
      if (!this.pointerIn)
        return;
      BackgroundSound.instance.PlaySound("NoResources", 0.0f);
    }
  }

  public void SetAvailable(bool _isavailable)
  {
    // Only a change from unavailable to available resets the colors and deactivates the toggle; a
    // repeated true call leaves it as it is.
    if (_isavailable && this.available != _isavailable)
    {
      this.bg.color = this.normalColors[0];
      this.outline.color = this.normalColors[1];
      this.empty.color = this.normalColors[3];
      this.SetActivated(false);
    }
    else if (!_isavailable)
    {
      // Becoming unavailable hides the item image and clears isActive directly, so the spice stops
      // counting toward the item id.
      this.bg.color = this.disabledColors[0];
      this.outline.color = this.disabledColors[1];
      this.item.enabled = false;
      this.empty.color = this.disabledColors[3];
      this.isActive = false;
    }
    this.available = _isavailable;
  }

  private void SetActivated(bool _isactivated)
  {
    // Re-shows the image that SetAvailable(false) hid; the tint, not visibility, tells an active
    // spice from an inactive one.
    this.item.enabled = true;
    this.item.color = _isactivated ? this.normalColors[2] : this.disabledColors[2];
    this.isActive = _isactivated;
  }
}
