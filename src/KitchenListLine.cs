/*
 * One clickable recipe row in the kitchen list. Initialize stores the recipe and the window, fills
 * the icon and title from the recipe id, and captures the selection image's color as the highlight
 * before hiding it. Clicks forward the recipe to the window's ClickedLine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Transport;
using KeyValueStorage;

public class KitchenListLine : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
  private AutoKitchen kitchenWindow;
  public Image recipeIcon;
  public Text nameText;
  public Image selection;
  private Color selectColor;
  private Color deselectColor;

  public KitchenRecipe myRecipe { get; private set; }

  public void Initialize(KitchenRecipe _recipe, AutoKitchen _window)
  {
    this.myRecipe = _recipe;
    this.kitchenWindow = _window;
    // The designer-set color must be read before it is replaced with transparent white, or the
    // highlight color would be lost.
    this.selectColor = this.selection.color;
    this.deselectColor = new Color(1f, 1f, 1f, 0.0f);
    this.selection.color = this.deselectColor;
    this.recipeIcon.sprite = Item.Icon(this.myRecipe.id);
    this.nameText.text = Item.Title(this.myRecipe.id, true);
  }

  public void Select(bool _selected)
  {
    this.selection.color = _selected ? this.selectColor : this.deselectColor;
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    BackgroundSound.instance.PlaySound("MouseClick", 0.0f);
    this.kitchenWindow.ClickedLine(this.myRecipe);
  }
}
