/*
 * A hand-rolled craft button that tints its text and outline by hover, press and enabled state and
 * tells the parent AutoKitchen to craft when a click completes. pressed and pointerIn together
 * require the press to end over the button to count; a release elsewhere only restores the colors.
 * CanCraft sets the label and the enabled state from outside.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Transport;
using KeyValueStorage;

public class KitchenCraftButton : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
  public Image craftButtonOutline;
  public Text craftButtonText;
  public bool canCraft;
  private AutoKitchen kitchenWindow;
  private Color basicColor;
  private Color hoverColor;
  private Color pressedColor;
  private Color disabledColor;
  private bool pressed;
  private bool pointerIn;

  private void Awake()
  {
    // Looked up in the parents, so the button must sit under the AutoKitchen window.
    this.kitchenWindow = this.GetComponentInParent<AutoKitchen>();
    this.basicColor = Singleton<ColorSystem>.GetInstance().GetColor("orange");
    // Hover and pressed colors are the orange scaled by 0.8 and 0.5; multiplying a Color scales
    // its alpha as well.
    this.hoverColor = Singleton<ColorSystem>.GetInstance().GetColor("orange") * 0.8f;
    this.pressedColor = Singleton<ColorSystem>.GetInstance().GetColor("orange") * 0.5f;
    this.disabledColor = Singleton<ColorSystem>.GetInstance().GetColor("red");
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    this.pointerIn = true;
    // pointerIn is updated even when disabled or held, so later state changes know where the
    // pointer is.
    if (!this.canCraft || this.pressed)
      return;
    this.craftButtonText.color = this.hoverColor;
    this.craftButtonOutline.color = this.hoverColor;
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    this.pointerIn = false;
    if (!this.canCraft || this.pressed)
      return;
    this.craftButtonText.color = this.basicColor;
    this.craftButtonOutline.color = this.basicColor;
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    this.pressed = true;
    if (!this.canCraft)
      return;
    this.craftButtonText.color = this.pressedColor;
    this.craftButtonOutline.color = this.pressedColor;
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    // Ignores a release that has no matching press.
    if (!this.pressed)
      return;
    this.pressed = false;
    if (this.canCraft)
    {
      if (this.pointerIn)
      {
        BackgroundSound.instance.PlaySound("MouseClick", 0.0f);
        this.craftButtonText.color = this.hoverColor;
        this.craftButtonOutline.color = this.hoverColor;
        this.kitchenWindow.CraftButton(null);
      }
      else
      {
        this.craftButtonText.color = this.basicColor;
        this.craftButtonOutline.color = this.basicColor;
      }
    }
    else
    {
      if (!this.pointerIn)
        return;
      // A disabled button plays a no-resources sound instead, and only when released over it.
      BackgroundSound.instance.PlaySound("NoResources", 0.0f);
    }
  }

  public void CanCraft(bool _can, int _text)
  {
    // 0 and 1 pick the label, and any other value keeps the current text.
    switch (_text)
    {
      case 0:
        this.craftButtonText.text = "Dialog:S12HomeSweetHome:AutoKitchenCraft".T((Dictionary<string, System.Func<string>>) null, null).ToUpper();
        break;
      case 1:
        this.craftButtonText.text = "Interface:Craft:Button:Full".T((Dictionary<string, System.Func<string>>) null, null).ToUpper();
        break;
    }
    this.canCraft = _can;
    if (!_can)
    {
      this.craftButtonText.color = this.disabledColor;
      this.craftButtonOutline.color = this.disabledColor;
    }
    else
    {
      // While hovered, the current colors are left unchanged.
      if (this.pointerIn)
        return;
      this.craftButtonText.color = this.basicColor;
      this.craftButtonOutline.color = this.basicColor;
    }
  }
}
