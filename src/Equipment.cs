/*
 * Keeps a player's equipped items (helm, armor, arrows, boots, two tools and two weapons) in the
 * networked EquipmentData, changes them under authority and builds the matching visuals on the
 * character. Changes enter through AuthEquip, AuthPop and the weapon-slot setters, which write
 * Data, raise the item events, start or end status effects and call SetDirty. Visuals are rebuilt
 * from Data both locally and in PostDeserialize: UpdateEquipState swaps cloth meshes and
 * UpdateEquippedWeaponView swaps the held weapon model. Item Changed events feed
 * AuthItemDurabilityChanged, which uses up stacked copies, unequips broken items and tries to
 * re-equip the same id from the inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using NetObjects;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

#pragma warning disable 618 //deprecates
/// <summary>
/// Attached to the same GameObject as Player, whose skinned body is found in children through an
/// AnimationHealper.
/// </summary>
[DisallowMultipleComponent]
public class Equipment : NetBehaviour<EquipmentData>, IEquipment {
  private Player m_Player;
  [SerializeField]
  private Transform m_ArmRight;
  [SerializeField]
  private Transform m_PalmLeft;
  [SerializeField]
  private Transform m_PalmRight;
  [SerializeField]
  private Transform m_ChestGrip;

  /// <summary>
  /// Looks up the Player component on first use and caches it in m_Player.
  /// </summary>
  private Player Player => m_Player ?? (m_Player = GetComponent<Player>());

  /// <summary>
  /// Built-in renderers (stock cloth, stock boots, normal hair, stock backpack) keyed by the slot
  /// that hides them while an item occupies it; filled once by TryInitializeDefaultClothes.
  /// </summary>
  private Dictionary<ItemType, Renderer> m_DefaultClothes = new Dictionary<ItemType, Renderer>();
  /// <summary>
  /// Body parts whose visibility depends on equipment, toggled by SetActiveBody.
  /// </summary>
  private Dictionary<BodyMesh, Renderer> m_BodyMeshes = new Dictionary<BodyMesh, Renderer>();

  #region ItemEvents
  public event Action<Item> ItemEquipped = (a) => { };
  public event Action<Item> ItemUnequipped = (a) => { };
  public event Action<Item> ItemCountUpdated = (a) => { };
  public event Action<Item> SecondWeaponEquiped = (a) => { };
  public event Action<Item> FirstWeaponEquiped = (a) => { };
  public event Action<DoubleSlotType> EquippedWeaponTypeChanged = (a) => { };
  public event Action<int> EquippedWeaponCountChanged = (a) => { };
  public event Action CurrentWeaponBrokeAndOwnerHasNoMore = () => { };
  #endregion //ItemEvents


  #region AliveItemsObj

  /// <summary>
  /// Cloth objects currently built for each slot by SwitchEqiup; set to null rather than removed
  /// when the slot is emptied.
  /// </summary>
  IDictionary<ItemType, GameObject> EquipObjects = new Dictionary<ItemType, GameObject>();

  /// <summary>
  /// Reports the first empty tool slot, preferring First; None means both tool slots are filled.
  /// </summary>
  public DoubleSlotType AvailableToolSlot{
    get {
      if (Data.FirstTool == null) {
        return DoubleSlotType.First;
      }
      if (Data.SecondTool == null) {
        return DoubleSlotType.Second;
      }
      return DoubleSlotType.None;
    }
  }

  /// <summary>
  /// Always has two entries in slot order, and either may be null.
  /// </summary>
  public IEnumerable<Item> Tools => new List<Item>() { Data.FirstTool, Data.SecondTool };

  /// <summary>
  /// Appends every slot and the active weapon slot to the base debug text, one per line.
  /// </summary>
  public override string DebugInfo {
    get {
      var a = new StringBuilder();
      a.AppendLine();

      a.AppendLine("Helm: " + Data.Helm);
      a.AppendLine("Armor: " + Data.Armor);
      a.AppendLine("Arrow: " + Data.Arrow);
      a.AppendLine("Boots: " + Data.Boots);

      a.AppendLine("FirstTool: " + Data.FirstTool);
      a.AppendLine("SecondTool: " + Data.SecondTool);

      a.AppendLine("FirstWeapon: " + Data.FirstWeapon);
      a.AppendLine("SecondWeapon: " + Data.SecondWeapon);

      a.AppendLine("EquippedWeaponType: " + Data.EquippedWeaponType);
      return base.DebugInfo + a.ToString();
    }
  }

  /// <summary>
  /// Setter is a no-op for the current value; otherwise it ends the old weapon's effect, switches
  /// the slot, starts the new weapon's effect, raises EquippedWeaponTypeChanged and refreshes the
  /// weapon model.
  /// </summary>
  public DoubleSlotType EquippedWeaponType {
    get {
      return Data.EquippedWeaponType;
    }
    private set {
      if (Data.EquippedWeaponType == value) {
        return;
      }

      // Effects are ended before Data changes because EquippedWeapon reads the slot from Data; an
      // empty slot gives a null weapon, which AuthActivateWeaponEffect ignores.
      if (Data.EquippedWeaponType != DoubleSlotType.None) {
        AuthActivateWeaponEffect(EquippedWeapon, false);
      }

      Data.EquippedWeaponType = value;

      AuthActivateWeaponEffect(EquippedWeapon, true);

      EquippedWeaponTypeChanged(value);
      UpdateEquippedWeaponView();
    }
  }


  /// <summary>
  /// Resolves the active slot to its item, giving null for None or when the active slot is empty.
  /// </summary>
  public Item EquippedWeapon {
    get {
      switch (EquippedWeaponType) {
        case DoubleSlotType.First:
          return FirstWeapon;
        case DoubleSlotType.Second:
          return SecondWeapon;
        default:
          return null;
      }
    }
  }

  public Weapon WeaponData {
    get {
      // Without a weapon the hand stats are used.
      if (EquippedWeapon == null) return Weapon.hand;

      return Weapon.Info(EquippedWeapon.id);
    }
  }

  public Item FirstWeapon {
    get {
      return Data.FirstWeapon;
    }
    // Only the authoritative side may write; the view refresh does nothing if the active weapon's
    // id is unchanged, so setting the inactive slot normally leaves the model alone.
    set {
      if (!HasAuthority) {
        Debug.LogError("No authority to set FirstWeapon");
        return;
      }

      Data.FirstWeapon = value;
      FirstWeaponEquiped(value);
      UpdateEquippedWeaponView();
      SetDirty("FirstWeapon.set");
    }
  }
  public Item SecondWeapon {
    get {
      return Data.SecondWeapon;
    }
    set {
      if (!HasAuthority) {
        Debug.LogError("No authority to set SecondWeapon");
        return;
      }

      Data.SecondWeapon = value;
      SecondWeaponEquiped(value);
      UpdateEquippedWeaponView();
      SetDirty("SecondWeapon.set");
    }
  }




  /// <summary>
  /// Transform and fake model of the weapon currently shown, replaced by UpdateEquippedWeaponView.
  /// </summary>
  public Transform WeaponTransfrom { get; private set; }
  public ItemModelFake WeaponItemModel { get; private set; }

  #endregion //AliveItemsObj

  public Transform ArmRight {
    get { return m_ArmRight; }
    protected set { m_ArmRight = value; }
  }

  public Transform PalmLeft {
    get { return m_PalmLeft; }
    protected set { m_PalmLeft = value; }
  }

  public Transform PalmRight {
    get { return m_PalmRight; }
    protected set { m_PalmRight = value; }
  }

  public Transform ChestGrip {
    get { return m_ChestGrip; }
    protected set { m_ChestGrip = value; }
  }

  private bool m_DefaultClothesInitialized = false;
  /// <summary>
  /// Runs once: PostDeserialize can fire before Start, so both call it, and the flag keeps the
  /// Dictionary.Add calls from throwing on an existing key.
  /// </summary>
  private void TryInitializeDefaultClothes(){
    if(m_DefaultClothesInitialized) {
      return;
    }

    // Matches child renderers by GameObject name; two children with the same listed name would
    // make Add throw.
    foreach (Renderer playerRenderer in MeshAnimationHelper.GetComponentsInChildren<Renderer>()) {
      switch (playerRenderer.gameObject.name) {
        case "StockCloth":
          m_DefaultClothes.Add(ItemType.Armor, playerRenderer);
          break;
        case "BootsStock":
          m_DefaultClothes.Add(ItemType.Boots, playerRenderer);
          break;
        // Normal hair is registered as the helm's default, so equipping a helm hides it.
        case "HairNormal":
          m_DefaultClothes.Add(ItemType.Helm, playerRenderer);
          m_BodyMeshes.Add(BodyMesh.HairNormal, playerRenderer);
          break;
        case "StockBackpack":
          m_DefaultClothes.Add(ItemType.Backpack, playerRenderer);
          break;
        // Sleeky hair starts hidden and SetActiveBody shows it while a helm is on.
        case "HairSleeky":
          m_BodyMeshes.Add(BodyMesh.HairSleeky, playerRenderer);
          playerRenderer.enabled = false;
          break;
        case "Arms":
          m_BodyMeshes.Add(BodyMesh.Arm, playerRenderer);
          break;
      }
    }

    m_DefaultClothesInitialized = true;
  }

  #region UnityCode
  void Start() {
    // Goes through the setter, so the first weapon's effect is started and the model is built.
    EquippedWeaponType = DoubleSlotType.First;

    TryInitializeDefaultClothes();

    // Reattaches durability tracking to items already in Data; removing before adding keeps the
    // handler from being attached twice. Helms and tools are not tracked.
    foreach (var startingItem in GetAllItems()) {
      if (startingItem.type != ItemType.Helm &&
        startingItem.type != ItemType.Tool) {
        startingItem.Changed -= ItemChanged;
        startingItem.Changed += ItemChanged;
        AuthItemDurabilityChanged(startingItem);
      }
    }
  }

  /// <summary>
  /// Only the authoritative side ticks items, and both weapon slots are ticked, not only the active
  /// one.
  /// </summary>
  public override void OnUpdate(){
    if (!HasAuthority) return;

    Data.Helm?.EquipmentUpdate(this, Time.deltaTime);
    Data.Armor?.EquipmentUpdate(this, Time.deltaTime);
    Data.Arrow?.EquipmentUpdate(this, Time.deltaTime);
    Data.Boots?.EquipmentUpdate(this, Time.deltaTime);

    Data.FirstTool?.EquipmentUpdate(this, Time.deltaTime);
    Data.SecondTool?.EquipmentUpdate(this, Time.deltaTime);

    Data.FirstWeapon?.EquipmentUpdate(this, Time.deltaTime);
    Data.SecondWeapon?.EquipmentUpdate(this, Time.deltaTime);
  }


  #endregion //UnityCode

  /// <summary>
  /// Rebuilds visuals from received data; clothes are set up first because UpdateEquipState reads
  /// m_DefaultClothes by slot.
  /// </summary>
  protected override void PostDeserialize(){
    base.PostDeserialize();
    TryInitializeDefaultClothes();

    UpdateEquippedWeaponView();

    UpdateEquipState(Data.Armor, ItemType.Armor);
    UpdateEquipState(Data.Boots, ItemType.Boots);
    UpdateEquipState(Data.Helm,  ItemType.Helm );
  }


  /// <summary>
  /// The text string of the equipped weapon this frame. This is a shortcut to avoid calculating it more times than necessary
  /// </summary>
  private string m_PreviousEquippedWeaponID;
  /// <summary>
  /// Compares only the item id: with First "Spear" and Second "Spear", switching slots leaves the
  /// existing model in place. A null or empty id removes the model and stops.
  /// </summary>
  public void UpdateEquippedWeaponView() {
    var weapon = EquippedWeapon;
    var equippedWeaponID = weapon?.id;
    if (m_PreviousEquippedWeaponID == equippedWeaponID) {
      return;
    }
    m_PreviousEquippedWeaponID = equippedWeaponID;

    var meshHelper = MeshAnimationHelper;
    // The old model is detached from the animation helper before it is destroyed.
    if (WeaponItemModel != null) {
      meshHelper.UnequipWeapon();
      Destroy(WeaponItemModel.gameObject);
    }

    if (string.IsNullOrEmpty(equippedWeaponID)) {
      return;
    }

    var weaponInfo = Weapon.Info(weapon.id);
    Transform weaponHolder = null;
    // A place with no case leaves weaponHolder null, and SetParent(null) then puts the model at
    // the scene root.
    switch (weaponInfo.place) {
      case WeaponPlace.ArmRight:
        weaponHolder = ArmRight;
        break;
      case WeaponPlace.PalmLeft:
        weaponHolder = PalmLeft;
        break;
      case WeaponPlace.PalmRight:
        weaponHolder = PalmRight;
        break;
      case WeaponPlace.ChestGrip:
        weaponHolder = ChestGrip;
        break;
    }


    // The id is cached before this check, so a missing prefab is not retried until the id changes.
    var prefab = PrefabStorage.GetFakeObject(weapon.id);
    if (prefab == null) {
      Debug.LogErrorFormat("Unable to find prefab with id {0}", weapon.id);
      return;
    }

    var itemModel = Instantiate(prefab);
    WeaponItemModel = itemModel;

    WeaponTransfrom = itemModel.transform;

    // The model and every mesh child share the player's layer, including inactive children because
    // of the true argument.
    WeaponTransfrom.gameObject.layer = Player.gameObject.layer;

    var wpnChilds = WeaponTransfrom.gameObject.GetComponentsInChildren<MeshRenderer>(true);
    foreach (var mesh in wpnChilds) {
      mesh.gameObject.layer = Player.gameObject.layer;
    }

    // Assumes the prefab's first child carries a Collider; it is disabled so the held model does
    // not collide.
    WeaponTransfrom.GetChild(0).GetComponent<Collider>().enabled = false;
    WeaponTransfrom.SetParent(weaponHolder);
    // The prefab's own root position and rotation are used as the offset inside the holder.
    WeaponTransfrom.localPosition = prefab.transform.position;
    WeaponTransfrom.localEulerAngles = prefab.transform.eulerAngles;
    // Init runs after parenting, with the current authority flag.
    WeaponItemModel.Init(weapon, HasAuthority);

    var torch = WeaponTransfrom.GetComponent<TorchObject>();
    if (torch) {
      if (torch.Crystal) {
        Player.Sound.CmdPlay("CrystalKindle", 10, loop:true);
      }
      else {
        Player.Sound.CmdPlay("Fire", 10, loop:true);
      }
    }

    if (meshHelper != null) {
      meshHelper.EquipNewWeapon(WeaponTransfrom.gameObject);
    }
    else {
      Debug.LogError("Couldn't find animation helper on " + this.name);
    }

    // While a boar suit is worn, the model moves to the suit's child named after the WeaponPlace
    // value, using the same prefab offset, and stays at the hand holder if none is found.
    var needToTransmit = Player.boarSuit != null;
    if(needToTransmit){
      var parent = Player.boarSuit.transform.FindRecursive(weaponInfo.place.ToString());
      if(parent != null){
        WeaponTransfrom.SetParent(parent);
        WeaponTransfrom.localPosition = prefab.transform.position;
        WeaponTransfrom.localEulerAngles = prefab.transform.eulerAngles;
      }
    }
  }


  #region UI_Invoke
  private AnimationHealper m_MeshAnimationHelper;
  /// <summary>
  /// Found once among the children and cached in m_MeshAnimationHelper.
  /// </summary>
  private AnimationHealper MeshAnimationHelper{
    get{
      return m_MeshAnimationHelper ?? (m_MeshAnimationHelper = ComponentHelper.FindComponentInGameObject<AnimationHealper>(gameObject, ComponentHelper.SeekPriority.ChildrenOnly));
    }
  }

  GameObject currentBackpack = null;
  /// <summary>
  /// Does nothing if no view prefab exists for this id and character. Otherwise the prefab is
  /// instantiated away from the scene at y = -100, SwitchEquipment builds the cloth on the animated
  /// body and passes the result to SetEquippedObject, the slot's default renderer and related body
  /// parts are hidden, and the temporary instance is destroyed.
  /// </summary>
  void SwitchEqiup(string prefabId, ItemType type) {
    var tempPrefab = PrefabStorage.GetView(prefabId, Player.Character);
    if (tempPrefab == null) return;
    var cloth = Instantiate(tempPrefab, new Vector3(0, -100, 0), Quaternion.identity);
    SwitchEquipment switcher = new SwitchEquipment(cloth, MeshAnimationHelper.transform, type);

    if (m_DefaultClothes.ContainsKey(type))
      m_DefaultClothes[type].enabled = false;
    SetActiveBody(type, false);

    switcher.AddEquipment(SetEquippedObject);
    Destroy(cloth);
  }

  /// <summary>
  /// state true means the slot is empty. For Helm, sleeky hair is shown only while a helm is on.
  /// For Armor, the arm mesh follows ArmorSystem.IsArmOn for the equipped armor, or state when no
  /// armor is set.
  /// </summary>
  void SetActiveBody(ItemType type, bool state){
    switch(type){
      case ItemType.Helm:
        if (m_BodyMeshes.ContainsKey(BodyMesh.HairSleeky))
          m_BodyMeshes[BodyMesh.HairSleeky].enabled = !state;
        break;
      case ItemType.Armor:
        if (m_BodyMeshes.ContainsKey(BodyMesh.Arm)) {
          if (Data.Armor != null) {
            m_BodyMeshes[BodyMesh.Arm].enabled = Singleton<ArmorSystem>.GetInstance().IsArmOn(Data.Armor.id);
          }
          else {
            m_BodyMeshes[BodyMesh.Arm].enabled = state;
          }
        }
        break;
    }
  }

  public enum BodyMesh{
    HairNormal,
    HairSleeky,
    Arm,
  }

  /// <summary>
  /// Does nothing while the player is in BuildingState. Otherwise it removes the slot's current
  /// cloth, shows the default renderer and body parts again, and builds the new item's cloth. It
  /// needs a default renderer registered for any slot that has a cloth object, or the indexer
  /// throws.
  /// </summary>
  void UpdateEquipState(Item item, ItemType type) {
    if ((Player.States.CurrentState as PlayerStateController.BuildingState) != null) {
      return;
    }

    if (EquipObjects.ContainsKey(type) && EquipObjects[type] != null) {
      if (type == ItemType.Armor){
        m_DefaultClothes[ItemType.Armor].enabled = true;
      }

      SetActiveBody(type, true);
      m_DefaultClothes[type].enabled = true;
      Destroy(EquipObjects[type]);
      EquipObjects[type] = null;
    }

    if (item == null) return;

    SwitchEqiup(item.id, item.type);
  }

  /// <summary>
  /// Backpacks go to currentBackpack and weapons are skipped, so only armor-like slots land in
  /// EquipObjects.
  /// </summary>
  void SetEquippedObject(ItemType type, GameObject obj) {
    if (type == ItemType.Backpack){
      currentBackpack = obj;
    } else if (type != ItemType.Weapon) {
      EquipObjects[type] = obj;
    }
  }
  #endregion //UI_Invoke

  /// <summary>
  /// specificSlot matters only for weapons and tools: None means the active weapon or the first
  /// tool. Single-slot types ignore it.
  /// </summary>
  public Item GetItem(ItemType type, DoubleSlotType specificSlot = DoubleSlotType.None) {
    switch (type) {
      case ItemType.Helm:
        return Data.Helm;
      case ItemType.Armor:
        return Data.Armor;
      case ItemType.Arrow:
        return Data.Arrow;
      case ItemType.Weapon:
        return GetWeapon(specificSlot);
      case ItemType.Boots:
        return Data.Boots;
      case ItemType.Tool:
        return GetTool(specificSlot);
      default:
        Debug.LogError("Unexpected ItemType: " + type);
        return null;
    }
  }

  /// <summary>
  /// Checks both slots with ==. Returns None for single-slot types or when the item is in neither
  /// slot.
  /// </summary>
  public DoubleSlotType GetItemSpecificSlot(Item item) {
    switch (item.type) {
      case ItemType.Weapon:
        if (GetWeapon(DoubleSlotType.First) == item)
          return DoubleSlotType.First;
        if (GetWeapon(DoubleSlotType.Second) == item)
          return DoubleSlotType.Second;
        break;

      case ItemType.Tool:
        if (GetTool(DoubleSlotType.First) == item)
          return DoubleSlotType.First;
        if (GetTool(DoubleSlotType.Second) == item)
          return DoubleSlotType.Second;
        break;
    }
    return DoubleSlotType.None;
  }

  /// <summary>
  /// Yields every occupied slot, including both weapons; used for ticking, durability hooks and
  /// popping everything.
  /// </summary>
  public IEnumerable<Item> GetAllItems() {
    if (Data.Helm != null) {
      yield return Data.Helm;
    }
    if (Data.Armor != null) {
      yield return Data.Armor;
    }
    if (Data.Arrow != null) {
      yield return Data.Arrow;
    }
    if (Data.Boots != null) {
      yield return Data.Boots;
    }

    if (Data.FirstTool != null) {
      yield return Data.FirstTool;
    }
    if (Data.SecondTool != null) {
      yield return Data.SecondTool;
    }

    if (FirstWeapon != null) {
      yield return FirstWeapon;
    }
    if (SecondWeapon != null) {
      yield return SecondWeapon;
    }
  }

  /// <summary>
  /// Like GetAllItems but yields only the active weapon, matching the items whose effects should be
  /// active.
  /// </summary>
  public IEnumerable<Item> GetEffectiveItems() {
    if (Data.Helm != null) {
      yield return Data.Helm;
    }
    if (Data.Armor != null) {
      yield return Data.Armor;
    }
    if (Data.Arrow != null) {
      yield return Data.Arrow;
    }
    if (Data.Boots != null) {
      yield return Data.Boots;
    }

    if (Data.FirstTool != null) {
      yield return Data.FirstTool;
    }
    if (Data.SecondTool != null) {
      yield return Data.SecondTool;
    }

    if (EquippedWeapon != null) {
      yield return EquippedWeapon;
    }
  }

  /// <summary>
  /// Splits count units off the active weapon stack. Example: Count 5, count 2 gives a new Item of
  /// 2 and leaves 3, raising EquippedWeaponCountChanged(3). When Count is at most count, the whole
  /// stack is unequipped and returned instead.
  /// </summary>
  public Item AuthGetEquippedWeapon(int count) {
    if (!HasAuthority) {
      Debug.LogError("Trying to equop itm without authority");
      return null;
    }

    if (EquippedWeapon == null) return null;

    Item weapon;
    if (EquippedWeapon.Count > count) {
      var result = new Item(EquippedWeapon.id, count);
      EquippedWeapon.Count -= count;
      weapon = result;

      EquippedWeaponCountChanged(EquippedWeapon.Count);
    }
    else {
      weapon = AuthPop(ItemType.Weapon);
    }

    SetDirty(null);

    return weapon;
  }

  /// <summary>
  /// Stores a copy of the given item, so later changes to the argument do not reach the equipped
  /// item. Returns false without authority, for null, or for a type without a slot.
  /// </summary>
  public bool AuthEquip(Item item, DoubleSlotType specificSlot = DoubleSlotType.None) {
      if (!HasAuthority) {
      Debug.LogError("Trying to equop itm without authority");
      return false;
    }

    if (item == null) {
      Debug.LogError("Equipped item can't be null");
      return false;
    }

    item = item.CopyItem();

    switch (item.type) {
      case ItemType.Helm:
        Data.Helm = item;
        break;

      case ItemType.Armor:
        Data.Armor = item;
        Singleton<AudioSystem>.GetInstance().PlayOverlaySound("ClothingEquip");
        break;

      case ItemType.Arrow:
        Data.Arrow = item;
        break;

      case ItemType.Weapon:
        AuthEquipWeapon(specificSlot, item);
        break;

      case ItemType.Boots:
        Data.Boots = item;
        break;

      case ItemType.Tool:
        AuthEquipTool(specificSlot, item);
        break;

      default:
        Debug.LogError("Trying equip non equipable type: " + item.type);
        return false;
    }

    // Durability tracking is attached and checked straight away, so an item equipped with health
    // at or below zero is handled now.
    ItemEquipped(item);
    if(item.type != ItemType.Helm &&
       item.type != ItemType.Tool) {
      item.Changed += ItemChanged;
      AuthItemDurabilityChanged(item);
    }

    SetDirty("AuthEquip");

    Player.QuestSystem.NotifyEvent(new QuestEvent.Equip(item.id));

    // Cloth visuals are rebuilt only for Helm, Armor and Boots.
    if(item.type != ItemType.Tool &&
    item.type != ItemType.Arrow &&
    item.type != ItemType.Weapon) {
      UpdateEquipState(item, item.type);
    }

    // Weapon effects are left to AuthActivateWeaponEffect, which applies them only to the active
    // slot.
    if(item.type != ItemType.Arrow &&
       item.type != ItemType.Weapon) {
      Player.CmdAddEffect(item.effectId);
    }
    #region CustomBehaviour
    if(item.id == "WendigoHat") {
      Player.AuthAddOwnGetHitEffect(new HitEffect() {
        id = "WendigoHatRage",
        chance = 100
      }, HitEffectTarget.Self);
    }
    if(item.id == "BoneKnife") {
      Player.CmdAddAura(
        item.id, 
        Player.GetStat(StatType.Detection).value,
        AuraTarget.Creature);
    }

    if (item.id == "CaveDiamond") {
      Player.SteamAchievements.UpdateCounter(AchievementType.DIAMOND, 1, AchievementUpdateType.Increase);
    }
    if (item.id == "Revolver") {
      Player.SteamAchievements.UpdateCounter(AchievementType.GUN, 1, AchievementUpdateType.Increase);
    }
    if(item.id == "StoneAxe") {
      Player.Tutorial.EquipStoneExeStep.CmdComplete();
    }
    #endregion //CustomBehaviour
    return true;
  }

  /// <summary>
  /// Moves the first inventory stack with this id into equipment inside a transaction on the
  /// inventory. The target is First if that slot is empty, otherwise Second, and the stack goes
  /// back to its slot if AuthEquip refuses it.
  /// </summary>
  public bool AuthEquipFromInventoryById(string id) {
    if (!HasAuthority || string.IsNullOrEmpty(id)){
      return false;
    }
    var inventory = Player.Inventory;
    var foundSlot = inventory.FindSlot(i => i != null && i.id == id);
    if(foundSlot == -1) {
      return false;
    }
    var transactionSuccessful = true;
    TryTransactionWithSimple(inventory.UID, () => {
      var itemInInventory = inventory.AuthRemoveFullSlot(foundSlot);
      if (itemInInventory == null) {
        transactionSuccessful = false;
        return;
      }
      var itemInInventorySlot = GetItem(itemInInventory.type, DoubleSlotType.First) == null ? DoubleSlotType.First : DoubleSlotType.Second;
      if (!AuthEquip(itemInInventory, itemInInventorySlot)) {
        inventory.AuthPut(itemInInventory, foundSlot);
      }
    }, null);
    // Becomes false only if removing the slot returned null; a refused equip that was put back
    // still reports true.
    return transactionSuccessful;
  }

  public void AuthSwitchWeapon() {
    if (!HasAuthority) {
      return;
    }

    // Uses the setter, so effects and the model follow the change.
    EquippedWeaponType = EquippedWeaponType.Other();
  }

  public void AuthChooseWeaponTypeDirectly(DoubleSlotType type) {
    if (!HasAuthority) {
      return;
    }

    EquippedWeaponType = type;
  }

  /// <summary>
  /// Returns null without authority. AuthPop without a slot takes the first tool and the active
  /// weapon, so the second tool and the other weapon are taken after the loop; entries from the
  /// loop can be null when the slot they targeted was already emptied.
  /// </summary>
  public IEnumerable<Item> AuthPopAllItems() {
    if (!HasAuthority) return null;

    var t = new List<Item>();
    foreach (var item in GetAllItems()) {
      t.Add(AuthPop(item.type));
    }

    var tool = AuthPop(ItemType.Tool, DoubleSlotType.Second);
    if (tool != null) {
      t.Add(tool);
    }

    var weapon = AuthPop(ItemType.Weapon, EquippedWeaponType.Other());
    if (weapon != null) {
      t.Add(weapon);
    }

    return t;
  }

  /// <summary>
  /// Empties a slot and undoes what AuthEquip set up: events, special id effects, status effect,
  /// durability handler and cloth. Returns null without authority, for a type without a slot, or
  /// when the slot was empty.
  /// </summary>
  public Item AuthPop(ItemType type, DoubleSlotType specificSlot = DoubleSlotType.None) {
    if (!HasAuthority) {
      return null;
    }

    Item result = null;
    switch (type) {
      case ItemType.Helm:
        result = Data.Helm;
        Data.Helm = null;
        break;

      case ItemType.Armor:
        result = Data.Armor;
        Data.Armor = null;
        break;

      case ItemType.Arrow:
        result = Data.Arrow;
        Data.Arrow = null;
        break;

      case ItemType.Weapon:
        result = AuthPopWeapon(specificSlot);
        break;

      case ItemType.Boots:
        result = Data.Boots;
        Data.Boots = null;
        break;

      case ItemType.Tool:
        result = AuthPopTool(specificSlot);
        break;

      default:
        Debug.LogError("Trying pop non equipable type: " + type);
        return null;
    }

    if (result == null) {
      return null;
    }

    ItemUnequipped(result);
    #region CustomBehaviour
    if (result.id == "WendigoHat") {
      Player.AuthRemoveOwnGetHitEffect(new HitEffect() {
        id = "WendigoHatRage",
        chance = 100
      }, HitEffectTarget.Self);
    }
    if (result.id == "BoneKnife") {
      Player.CmdRemoveAura("BoneKnife");
    }
    #endregion //CustomBehaviour
    // Weapon effects were already ended by AuthPopWeapon when the active slot was popped.
    if (result.type != ItemType.Arrow &&
       result.type != ItemType.Weapon) {
      Player.CmdFinishEffect(result.effectId);
    }

    result.Changed -= ItemChanged;
    UpdateEquipState(null, result.type);

    return result;
  }

  /// <summary>
  /// Needs authority, an equipable type and a free slot. Single-slot types ignore the slot
  /// argument, so both calls read the same field: with a helm on, both are non-null and the result
  /// is false.
  /// </summary>
  public bool CanEquip(Item item) {
    return
      item != null &&
      HasAuthority && (
      item.type == ItemType.Helm ||
      item.type == ItemType.Armor ||
      item.type == ItemType.Arrow ||
      item.type == ItemType.Weapon ||
      item.type == ItemType.Boots ||
      item.type == ItemType.Tool) && (
      GetItem(item.type, DoubleSlotType.First) == null ||
      GetItem(item.type, DoubleSlotType.Second) == null);
  }

  /// <summary>
  /// Toggles the three hand holders; ChestGrip is not touched.
  /// </summary>
  public void SetWeaponShown(bool shown) {
    ArmRight.gameObject.SetActive(shown);
    PalmLeft.gameObject.SetActive(shown);
    PalmRight.gameObject.SetActive(shown);
  }

  /// <summary>
  /// Activating passes the weapon's hit and run animation values to the controller and adds its
  /// effect; deactivating passes zeros and ends the effect. A null weapon does nothing.
  /// </summary>
  private void AuthActivateWeaponEffect(Item weapon, bool activate) {
    if (weapon == null) {
      return;
    }

    if (activate) {
      var weaponInfo = Weapon.Info(weapon.id);
      Player.Control.AuthItemEquipped((float) weaponInfo.hitAnimation, (float) weaponInfo.runAnimation);
      Player.CmdAddEffect(weapon.effectId);
    }
    else {
      Player.Control.AuthItemEquipped(0, 0);
      Player.CmdFinishEffect(weapon.effectId);
    }
  }

  /// <summary>
  /// Weapons always report false here, whatever their slots hold.
  /// </summary>
  public bool HasEmptySlot(ItemType type) {
    switch (type) {
      case ItemType.Helm:
        return Data.Helm == null;
      case ItemType.Armor:
        return Data.Armor == null;
      case ItemType.Arrow:
        return Data.Arrow == null;
      case ItemType.Boots:
        return Data.Boots == null;
      case ItemType.Weapon:
        return false;
      case ItemType.Tool:
        return AvailableToolSlot != DoubleSlotType.None;
    }
    return false;
  }


  /// <summary>
  /// None picks the active slot if it is empty, otherwise the other slot, and calls itself with
  /// that slot. The effect starts only when the slot written is the active one.
  /// </summary>
  private void AuthEquipWeapon(DoubleSlotType slot, Item weapon) {
    if (!HasAuthority) {
      return;
    }

    switch (slot) {
      case DoubleSlotType.None:
        if (GetItem(ItemType.Weapon, EquippedWeaponType) == null) {
          AuthEquipWeapon(EquippedWeaponType, weapon);
        }
        else {
          var slotToEquip = EquippedWeaponType == DoubleSlotType.First ?
            DoubleSlotType.Second : DoubleSlotType.First;
          AuthEquipWeapon(slotToEquip, weapon);
        }
        break;

      case DoubleSlotType.First:
        FirstWeapon = weapon;
        break;

      case DoubleSlotType.Second:
        SecondWeapon = weapon;
        break;
    }

    if (slot == EquippedWeaponType) {
      AuthActivateWeaponEffect(weapon, true);
    }

    Singleton<AudioSystem>.GetInstance().PlayOverlaySound("WeaponEquip");
  }

  /// <summary>
  /// None resolves to the free tool slot, or overwrites First when both are full. The recursive
  /// call plays the sound, so the outer call returns at once.
  /// </summary>
  private void AuthEquipTool(DoubleSlotType slot, Item tool) {
    if (!HasAuthority) {
      return;
    }

    switch (slot) {
      case DoubleSlotType.None:
        var toolSlot = AvailableToolSlot;
        AuthEquipTool(toolSlot == DoubleSlotType.None ? DoubleSlotType.First : toolSlot, tool);
        return;

      case DoubleSlotType.First:
        Data.FirstTool = tool;
        break;

      case DoubleSlotType.Second:
        Data.SecondTool = tool;
        break;
    }

    Singleton<AudioSystem>.GetInstance().PlayOverlaySound("ToolEquip");
  }

  /// <summary>
  /// None pops the active slot through a recursive call, which also ends the effect. With no active
  /// slot nothing is popped.
  /// </summary>
  private Item AuthPopWeapon(DoubleSlotType type) {
    Item result = null;
    switch (type) {
      case DoubleSlotType.None:
        if (EquippedWeaponType != DoubleSlotType.None) {
          result = AuthPopWeapon(EquippedWeaponType);
        }
        break;

      case DoubleSlotType.First:
        result = FirstWeapon;
        FirstWeapon = null;
        break;

      case DoubleSlotType.Second:
        result = SecondWeapon;
        SecondWeapon = null;
        break;
    }

    // The popped weapon's effect ends only if it came from the active slot.
    if (type == EquippedWeaponType) {
      AuthActivateWeaponEffect(result, false);
    }

    return result;
  }

  /// <summary>
  /// None is treated as First, matching GetTool.
  /// </summary>
  private Item AuthPopTool(DoubleSlotType type) {
    Item result = null;
    switch (type) {
      case DoubleSlotType.None:
      case DoubleSlotType.First:
        result = Data.FirstTool;
        Data.FirstTool = null;
        break;

      case DoubleSlotType.Second:
        result = Data.SecondTool;
        Data.SecondTool = null;
        break;
    }

    return result;
  }

  private Item GetTool(DoubleSlotType type) {
    switch (type) {
      case DoubleSlotType.None:
      case DoubleSlotType.First:
        return Data.FirstTool;

      case DoubleSlotType.Second:
        return Data.SecondTool;
    }
    return null;
  }

  private Item GetWeapon(DoubleSlotType type) {
    switch (type) {
      case DoubleSlotType.None:
        return EquippedWeapon;

      case DoubleSlotType.First:
        return FirstWeapon;

      case DoubleSlotType.Second:
        return SecondWeapon;
    }
    return null;
  }

  /// <summary>
  /// Runs for every Changed on a tracked item: it applies the durability rules and then raises
  /// ItemCountUpdated.
  /// </summary>
  private void ItemChanged(Item item) {
    AuthItemDurabilityChanged(item);

    ItemCountUpdated(item);
  }

  /// <summary>
  /// At zero health, a stack with more copies uses one up. Example: Count 3 → Count 2 with health
  /// back to healthMax. The handler is detached during these writes so they cannot re-enter this
  /// method. The last copy is unequipped from its own slot.
  /// </summary>
  private void AuthItemDurabilityChanged(Item item) {
    if (!HasAuthority) {
      return;
    }

    if ((float) item.health <= 0) {
      if (item.Count > 1) {
        item.Changed -= ItemChanged;
        item.Count--;
        item.health = (ObscuredFloat) item.healthMax;
        item.Changed += ItemChanged;

        return;
      }

      var destroyingCurrentWeapon = item == EquippedWeapon;
      AuthPop(item.type, GetItemSpecificSlot(item));
      // Only these types are replaced from the inventory by the same id; a broken helm or tool
      // just leaves its slot empty.
      var isBroken = item.type == ItemType.Weapon ||
        item.type == ItemType.Armor ||
        item.type == ItemType.Boots ||
        item.type == ItemType.Arrow;

      var hasReplaced = false;
      if (item != null && isBroken) {
        hasReplaced = AuthEquipFromInventoryById(item.id);
      }
      // Owners are told only when the active weapon broke and no copy was found to take its place.
      if(destroyingCurrentWeapon && !hasReplaced) {
        CurrentWeaponBrokeAndOwnerHasNoMore();
      }

      GetComponent<Player>().NotifyObservers();

      return;
    }
  }

  /// <summary>
  /// Adds the effect of every effective item that has a non-empty effectId, with no check for
  /// effects already running.
  /// </summary>
  public void AuthUpdateEquipmentEffects() {
    if (!HasAuthority) {
      return;
    }
    foreach (var item in GetEffectiveItems().
                         Where(a=>!string.IsNullOrEmpty(a.effectId)).
                         Select(a=>a.effectId)) {
      Player.CmdAddEffect(item);
    }
  }


  /// <summary>
  /// Inspector context-menu action that builds meshObjectToEquip as armor on the animated body,
  /// with no save callback, and removes the temporary instance at once with DestroyImmediate.
  /// </summary>
  [ContextMenu("Equip Item")]
  public void EqiupObject() {
    var cloth = Instantiate(meshObjectToEquip, new Vector3(0, -100, 0), Quaternion.identity);
    SwitchEquipment switcher = new SwitchEquipment(cloth, ComponentHelper.FindComponentInGameObject<AnimationHealper>(gameObject, ComponentHelper.SeekPriority.ChildrenOnly).transform, ItemType.Armor);
    switcher.AddEquipment(null);
    DestroyImmediate(cloth);
  }

  [SerializeField]
  private GameObject meshObjectToEquip;
}
