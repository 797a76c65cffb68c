/*
 * Drives a kitchen crafting window. Start builds one list line per recipe from the garden
 * controller's recipe list and selects the first recipe. Spice toggles and list clicks report back
 * to this window, and CraftButton builds the cooked item and runs a networked transaction that
 * takes ingredients and spices from the player's inventory and adds the result. Initialize must
 * run before Start, because Start reads recipes through the stored GardenController. The output
 * item id is the recipe id with the active spice count appended when it is nonzero, and CanCraft
 * applies the same rule when it looks for a stack to join.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Transport;
using KeyValueStorage;
using NetObjects;

public class AutoKitchen : NetBehaviourWithoutData
{
  /// <summary>
  /// Maps each recipe to its list line so the line can be found from its recipe; Add throws if the
  /// recipe list holds the same recipe twice.
  /// </summary>
  private Dictionary<KitchenRecipe, KitchenListLine> recipeLines = new Dictionary<KitchenRecipe, KitchenListLine>();
  public string myID = "autokitchen";
  public GameObject listLineObject;
  public RectTransform recipesListRect;
  public Text basicDescription;
  public ReceiptItem[] recipeIcons = new ReceiptItem[3];
  public GameObject[] plusPrefabs = new GameObject[2];
  public KitchenRecipe currentRecipe;
  public KitchenSpice[] spices = new KitchenSpice[2];
  private List<KitchenRecipe> recipes;
  /// <summary>
  /// isEnoughIngredients gates CraftButton, and willFreeSlot is what CanCraft returns when the
  /// inventory has no room for the output.
  /// </summary>
  private bool isEnoughIngredients;
  private bool willFreeSlot;
  private bool spiceContainInInventory;
  private GardenController m_GardenController;

  public void Initialize(GardenController c)
  {
    this.m_GardenController = c;
  }

  private void Start()
  {
    // Read through m_GardenController, so Initialize must already have been called.
    this.recipes = this.m_GardenController.GardenSystem.recipes;
    for (int index = 0; index < this.recipes.Count; ++index)
    {
      GameObject gameObject = Object.Instantiate<GameObject>(this.listLineObject);
      // Passing false keeps the prefab's local layout values instead of preserving its world
      // position under the new parent.
      gameObject.transform.SetParent(this.recipesListRect, false);
      KitchenListLine component = gameObject.GetComponent<KitchenListLine>();
      this.recipeLines.Add(this.recipes[index], component);
      component.Initialize(this.recipes[index], this);
      // Only the first recipe is selected automatically, so the window opens with a current
      // selection.
      if (index == 0)
        this.ClickedLine(this.recipes[index]);
    }
  }

  public void ClickedLine(KitchenRecipe _recipe)
  {
  }

  private void SetIngredients(List<KitchenRecipeItem> _ingredients)
  {
  }

  /// <summary>
  /// Does nothing until a recipe is selected; otherwise it re-evaluates ingredients for the current
  /// recipe. KitchenSpice calls this on every pointer release.
  /// </summary>
  public void RefreshCraftButton(int slot = 0)
  {
    if (this.currentRecipe == null)
      return;
    this.SetIngredients(this.currentRecipe.items);
  }

  public bool CanCraft(Player visitor)
  {
    int num = 0;
    bool flag = true;
    foreach (KitchenSpice spice in this.spices)
    {
      if (spice.isActive)
        ++num;
    }
    if (num == 0 && this.spiceContainInInventory && visitor.Inventory.GetEmptySlot() >= 0)
      flag = false;
    // Returns true whenever the inventory has an empty slot or an incomplete stack of the output
    // id, and falls back to willFreeSlot only when it has neither. For example, a recipe with 2
    // active spices looks for a stack of id + "2".
    if ((!flag || visitor.Inventory.GetIncompleteSlot(this.currentRecipe.id + (num > 0 ? num.ToString() : "")) < 0) && visitor.Inventory.GetEmptySlot() < 0)
      return this.willFreeSlot;
    return true;
  }

  public void CraftButton(Player visitor)
  {
    // Nothing happens unless ingredients were judged sufficient and a recipe is selected.
    if (!this.isEnoughIngredients || this.currentRecipe == null)
      return;
    int activeSpiceCount = 0;
    // The active spices are captured now so that the transaction removes exactly the ones counted
    // into the item id.
    List<KitchenSpice> usedSpices = new List<KitchenSpice>();
    foreach (KitchenSpice spice in this.spices)
    {
      if (spice.isActive)
      {
        ++activeSpiceCount;
        usedSpices.Add(spice);
      }
    }
    // 2 active spices give the id + "2" and none give the bare recipe id, matching the id CanCraft
    // checks.
    Item _item = new Item(this.currentRecipe.id + (activeSpiceCount > 0 ? activeSpiceCount.ToString() : ""), 1);
    // Health is healthMax scaled by the ItemDurability stat as a percentage, then rounded:
    // healthMax 200 at stat 110 gives 220.
    _item.health = (ObscuredFloat) Mathf.Round((float) _item.healthMax * visitor.GetStat(StatType.ItemDurability).value / 100f);
    _item.Count = (ObscuredInt) 1;
    PlayerInventory playerInventory = visitor.Inventory;
    // Both the kitchen and the inventory take part by UID, and the lambda holds the authoritative
    // removals of ingredients and one of each used spice plus the addition of the new item.
    LocalClient.TryTransactionSimple(new UID[2]
    {
      this.Identity.UID,
      playerInventory.Identity.UID
    }, () =>
    {
      List<KitchenRecipeItem> items = this.currentRecipe.items;
      for (int index = 0; index < items.Count; ++index)
        playerInventory.AuthRemove(items[index].itemId, items[index].count);
      foreach (KitchenSpice spice in usedSpices)
        playerInventory.AuthRemove(spice.id, 1);
      playerInventory.AuthAdd(_item);
      // Reports the craft by the plain recipe id, not the spiced output id.
      QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.Craft, this.currentRecipe.id, false, false);
    }, null);
  }

  public void CloseWindowButton()
  {
    BackgroundSound.instance.PlaySound("MouseClick", 0.0f);
  }

  public void CloseWindow(string _id)
  {
    // Ignores close requests meant for other windows, matching on myID.
    if (!(_id == this.myID))
      return;
    Object.Destroy(this.gameObject);
  }

  private void OnDestroy()
  {
  }
}
