/*
 * A single planting spot in a garden bed, keyed in GardenController by vegetableId plus its
 * sibling index. When the controller reports a change for that key, the spot refreshes its visible
 * growth model and harvest items, starts a once-per-second polling coroutine while the place holds
 * a plant, and switches its layer so it is usable only when planted. Using a grown spot moves its
 * harvest into the player's inventory inside a transaction. Using a spot that has not finished
 * growing shows how many days remain.
 */
using System.Collections;
using System.Collections.Generic;
using BrandNewUI;
using KeyValueStorage;
using UnityEngine;
using NetObjects;

public class Plants : UsableCmd
{
    /// <summary>
    /// Serialized key read by SetGrowedItems, SetPlantByStatus, AuthPerform, AddPlant, Growing and
    /// CanBeUsedBy; OnChange compares against the computed PlaceId instead.
    /// </summary>
    public string placeId;

    public VegetableStatus status;
    private IEnumerator growing;
    public string vegetableId;
    public List<GameObject> plantStates;
    public List<GameObject> GrowedItems;

    /// <summary>
    /// Shared one-second wait reused by every Growing iteration.
    /// </summary>
    WaitForSeconds waitUpdate = new WaitForSeconds(1);

    PlantHintCreator m_HintCreator;

    PlantHintCreator HintCreator
    {
        get
        {
            if (m_HintCreator == null)
            {
                m_HintCreator = GetComponent<PlantHintCreator>();
            }
            return m_HintCreator;
        }
    }


    GardenController m_GardenController;

    public GardenController GardenController
    {
        get
        {
            if (m_GardenController != null)
                return m_GardenController;

            return m_GardenController = ComponentHelper.FindComponentInGameObject<GardenController>(gameObject, ComponentHelper.SeekPriority.ParentOnly);
        }
    }

    [ContextMenu("Get growed items")]
    public void GetGrowedItems()
    {
        GrowedItems = new List<GameObject>();

        // Child index 2 holds the grown models, as laid out by Gardener.FillGarden.
        foreach (Transform item in transform.GetChild(2))
        {
            GrowedItems.Add(item.gameObject);
        }
    }

    /// <summary>
    /// For example, vegetableId "Carrot" at sibling index 2 gives "Carrot2".
    /// </summary>
    private string PlaceId { get { return vegetableId + transform.GetSiblingIndex(); } }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);

        // OnDisable removes this subscription; the direct call applies the current stored state
        // right away.
        GardenController.PlaceChanged += OnChange;

        OnChange(PlaceId);
    }

    private void OnChange(string placeId)
    {
        if (placeId != PlaceId)
            return;

        SetGrowedItems();
        SetPlantByStatus();

        if (GardenController.Has(placeId))
            growing = Growing();
        else
            growing = null;

        if (growing != null)
            StartCoroutine(growing);

        // An unplanted spot goes to the Default layer, and any other status puts it on Usable.
        gameObject.layer = GardenController.GetStatus(placeId) == VegetableStatus.NotPlanted
            ? LayerMask.NameToLayer("Default")
            : LayerMask.NameToLayer("Usable");
    }

    private void OnDisable()
    {
        GardenController.PlaceChanged -= OnChange;

        if (growing != null)
            StopCoroutine(growing);
    }

    public override bool CanBeUsedBy(Player sender)
    {
        // Also requires the garden to hold an entry for this place.
        return base.CanBeUsedBy(sender) && GardenController.Has(placeId);
    }

    public override void AuthPerform(UID sender)
    {
        base.AuthPerform(sender);

        if (GardenController.GetStatus(placeId) == VegetableStatus.Growed)
        {
            var inventory = Locator.ObjectCreator.Get<Player>(sender).Inventory;

            // Locks both the inventory and the garden controller. The count that AuthAdd returns
            // is written back as the place's count, and only a zero resets the place to unplanted.
            LocalClient.TryTransactionSimple(new[] {inventory.UID, GardenController.UID}, () =>
            {
                var vegetable = GardenController.Get(placeId);
                var newCount = inventory.AuthAdd(new Item(vegetableId, vegetable.Count));
                GardenController.AuthSetCount(placeId, newCount);
                SetGrowedItems();
                
                if (newCount == 0)
                {
                    GardenController.AuthResetStatus(placeId);
                    SetPlantByStatus();
                }
            });
        }
        else
        {
            // Days elapsed round up. For example, planted at 1000 with a day length of 600 and a
            // current time of 1700, 700/600 ≈ 1.17 becomes 2; with a 3-day growth time the popup
            // shows 3 - 2 + 1 = 2.
            int day = Mathf.CeilToInt((Locator.DayNightControl.Time - GardenController.GetTime(placeId)) / Locator.DayNightControl.DayCycleLength);

            var text = "Dialog:S12HomeSweetHome:SeedsAre".T() + " " + ("Item:" + vegetableId).T() + "\n" +
                       "Dialog:S12HomeSweetHome:HarvestDaysLeft".T() + " " + (GardenController.GardenSystem.GetDayCount(vegetableId) - day + 1).ToString();

            HintCreator.ShowPopup(text.ToUpper(), 3f);
        }
    }

    /// <summary>
    /// Shows the first Count grown items and hides the rest: Count 2 activates items 0 and 1. With
    /// no entry for the place, the items are left unchanged.
    /// </summary>
    private void SetGrowedItems()
    {
        var obj = GardenController.Get(placeId);

        if (obj == null)
            return;

        for (int i = 0; i < GrowedItems.Count; i++)
        {
            GrowedItems[i].SetActive(obj.Count >= i + 1);
        }
    }

    /// <summary>
    /// Hides every model, then shows the one for the current status at index (int)status - 1, so
    /// status value 1 shows the first model.
    /// </summary>
    private void SetPlantByStatus()
    {
        status = GardenController.GetStatus(placeId);

        plantStates.ForEach(x => x.SetActive(false));

        if (status != VegetableStatus.NotPlanted)
        {
            gameObject.layer = LayerMask.NameToLayer("Usable");
            plantStates[(int) status - 1].SetActive(true);
        }
    }

    /// <summary>
    /// Runs inside a transaction on the garden controller; a place that already has a plant is left
    /// unchanged.
    /// </summary>
    public void AddPlant(string vegetableType)
    {
        TryTransactionWithSimple(GardenController, ()=>
        {
           if(GardenController.Has(placeId))
               return;

           GardenController.AuthAdd(placeId, vegetableType, StartTimeout());

           growing = Growing();

           StartCoroutine(growing);
        });
    }

    /// <summary>
    /// Polls the stored status each second and refreshes visuals only when the model for that
    /// status is not yet active, which is the case right after the status changes. Reaching Growed
    /// also refreshes the harvest items.
    /// </summary>
    private IEnumerator Growing()
    {
        SetGrowedItems();

        while (enabled)
        {
            status = GardenController.GetStatus(placeId);
            if ((int) status - 1 >= 0 && !plantStates[(int) status - 1].activeSelf)
            {
                if (status == VegetableStatus.Growed)
                    SetGrowedItems();

                SetPlantByStatus();
            }
            yield return waitUpdate;
        }
    }
}
