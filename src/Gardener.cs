/*
 * A garden-bed terminal that plants one vegetable type across all Plants spots under plantsHolder
 * and sways a watering object once something is planted. On the authority, AuthPerform consumes
 * the "Seed"+VegetableId quest item, records the achievement and quest event, and has every spot
 * add a plant; the outcome goes to clients as an RPC. Clients then swap colliders, play the sound
 * and start the sway, or show a hint popup on failure. The planted state is read from
 * GardenController under VegetableId + "0", the place id of the spot at sibling index 0. The
 * context-menu methods set up the spot children in the editor.
 */
using System.Collections;
using System.Collections.Generic;
using BrandNewUI;
using KeyValueStorage;
using Transport;
using UnityEngine;
using NetObjects;

public class Gardener : UsableCmdRpc<UsableData, GardenerPerformRpc>
{
    [SerializeField]
    private string VegetableId;
    [SerializeField]
    private GameObject plantsHolder;
    [SerializeField]
    private GameObject polivalka;
    /// <summary>
    /// Collider active only while nothing is planted; sCollider takes over once planted, so exactly
    /// one of them is enabled after initialization or a successful plant.
    /// </summary>
    [SerializeField]
    private Collider fCollider;
    [SerializeField]
    private Collider sCollider;

    private GardenController m_GardenController;
    private GardenerHintCreator m_HintCreator;
    private Sound m_Sound;

    private Coroutine polivalkaCoroutine;

    private GardenController GardenController
    {
        get
        {
            if (m_GardenController != null)
                return m_GardenController;

            // Searches parents only and caches the hit; a null result is not cached, so the search
            // repeats on the next access.
            return m_GardenController = ComponentHelper.FindComponentInGameObject<GardenController>(gameObject, ComponentHelper.SeekPriority.ParentOnly);
        }
    }

    private GardenerHintCreator HintCreator
    {
        get
        {
            if (m_HintCreator == null)
            {
                m_HintCreator = GetComponent<GardenerHintCreator>();
            }

            return m_HintCreator;
        }
    }

    private Sound Sound
    {
        get
        {
            if (m_Sound != null)
                return m_Sound;

            return m_Sound = GetComponent<Sound>();
        }
    }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);
        // Uses the first spot's state as the bed's state, because all spots are planted together
        // in AuthTryPlantSeed.
        fCollider.enabled = GardenController.GetStatus(VegetableId + "0") == VegetableStatus.NotPlanted;
        sCollider.enabled = GardenController.GetStatus(VegetableId + "0") != VegetableStatus.NotPlanted;

        if (GardenController.GetStatus(VegetableId + "0") != VegetableStatus.NotPlanted)
        {
            StartCoroutine(IrrigationSystemMoving());
        }
    }

    private float speed = 0.1f;
    private float amp = 1.3f;
    /// <summary>
    /// Keeps the starting x and y and swings z as sin(time × 0.1) × 1.3, so the object moves
    /// between -1.3 and 1.3 with a period of about 62.8 seconds; it stops when this component is
    /// disabled.
    /// </summary>
    private IEnumerator IrrigationSystemMoving()
    {
        Vector3 pos = Vector3.zero;
        pos = polivalka.transform.localPosition;

        while (enabled)
        {
            pos.z = Mathf.Sin(Time.time * speed) * amp;

            polivalka.transform.localPosition = pos;

            yield return null;
        }
    }

    /// <summary>
    /// Planting requires the quest item whose id is "Seed" followed by VegetableId, for example
    /// "SeedCarrot" for VegetableId "Carrot".
    /// </summary>
    public bool CanPlantSeed()
    {
        var seedId = "Seed" + VegetableId;

        return Locator.QuestSystem.CheckQuestItem(seedId);
    }

    /// <summary>
    /// Returns false with no side effects if the sender is not a known Player or the seed item is
    /// missing; otherwise it consumes the seed and applies all effects before returning true.
    /// </summary>
    private bool AuthTryPlantSeed(UID sender)
    {
        var player = Locator.ObjectCreator.Get<Player>(sender);
        if (player == null)
        {
            return false;
        }

        var seedId = "Seed" + VegetableId;

        if (!CanPlantSeed())
            return false;

        Locator.QuestSystem.RemoveQuestItem(seedId);
        player.SteamAchievements.UpdateCounter(
            AchievementType.PLANTED, 1,
            AchievementUpdateType.Increase);

        Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S12UseSeed"));

        // Every spot under the holder is asked to add a plant; AddPlant itself skips spots whose
        // place already has one.
        foreach (var place in plantsHolder.GetComponentsInChildren<Plants>())
        {
            place.AddPlant(VegetableId);
        }

        player.MindSystem.Think("S12FirstSeedPlant");


        return true;
    }

    public override void Perform(UID sender)
    {
        base.Perform(sender);

        // Played for every use, whether or not planting later succeeds.
        Sound.CmdPlay("TerminalAction");
    }

    public override void AuthPerform(UID sender)
    {
        base.AuthPerform(sender);

        var success = AuthTryPlantSeed(sender);
        var rpc = new Transport.GardenerPerformRpc
        {
            Successful = success
        };

        // The result reaches clients reliably and in order, subject to the per-second RPC limit.
        this.SendRpc(rpc, reliable: true,
            channel:Channel.ReliableSequenced,
            limitRpcPerSecond:true);
    }

    protected override void ReceivePerformRpc(GardenerPerformRpc rpc)
    {
        if (rpc.Successful)
        {
            // Matches the planted collider setup that OnEnabledAndInitialized applies when a
            // planted bed loads.
            fCollider.enabled = false;
            sCollider.enabled = true;
            Sound.CmdPlay("TerminalAction");
            StartCoroutine(IrrigationSystemMoving());
        }
        else
        {
            // On failure the popup text depends on the first Plants found: an unplanted spot gets
            // the plant-the-seeds message naming the item, otherwise the seeds-are message; both
            // are localized, upper-cased and shown for 3 seconds.
            if (plantsHolder.GetComponentInChildren<Plants>().status == VegetableStatus.NotPlanted)
            {
                HintCreator.ShowPopup(("Dialog:S12HomeSweetHome:PlantTheSeeds".T() + ": " + ("Item:" + VegetableId).T()).ToUpper(), 3);
            }
            else
            {
                HintCreator.ShowPopup(("Dialog:S12HomeSweetHome:SeedsAre".T() + " " + ("Item:" + VegetableId).T()).ToUpper(), 3);
            }
        }

    }

    /// <summary>
    /// Editor helper that copies VegetableId onto every direct child's Plants, so their PlaceId
    /// values become VegetableId plus sibling index. Every direct child must carry a Plants
    /// component.
    /// </summary>
    [ContextMenu("SetVegetableId")]
    public void SetVegetableId()
    {
        foreach (Transform child in plantsHolder.transform)
        {
            child.GetComponent<Plants>().vegetableId = VegetableId;
        }
    }

    /// <summary>
    /// Fills each spot's plantStates with its first three children in order; Plants shows
    /// plantStates[(int)status - 1], so the child order must follow the status order.
    /// </summary>
    [ContextMenu("Fill states")]
    public void FillStates()
    {
        foreach (Transform child in plantsHolder.transform)
        {
            var plant = child.GetComponent<Plants>();
            plant.plantStates = new List<GameObject>();
            plant.plantStates.Add(child.GetChild(0).gameObject);
            plant.plantStates.Add(child.GetChild(1).gameObject);
            plant.plantStates.Add(child.GetChild(2).gameObject);
        }
    }

    /// <summary>
    /// Adds three prefabs at each spot's origin: the planted earth, then the VegetableId+"1" and
    /// VegetableId+"2" models. GetGrowedItems then collects the children of child index 2, which on
    /// a spot with no previous children is the VegetableId+"2" instance.
    /// </summary>
    [ContextMenu("Fill garden")]
    public void FillGarden()
    {
        foreach (Transform child in plantsHolder.transform)
        {

            var prefab = Instantiate(Resources.Load<GameObject>("Garden/PlantedEarth"));
            prefab.transform.SetParent(child);
            prefab.transform.localPosition = Vector3.zero;
            var prefabSeed = Instantiate(Resources.Load<GameObject>("Garden/" + VegetableId + "1"));
            prefabSeed.transform.SetParent(child);
            prefabSeed.transform.localPosition = Vector3.zero;
            var prefabGrowed = Instantiate(Resources.Load<GameObject>("Garden/" + VegetableId + "2"));
            prefabGrowed.transform.SetParent(child);
            prefabGrowed.transform.localPosition = Vector3.zero;
            child.GetComponent<Plants>().GetGrowedItems();
        }
    }
}
