/*
 * Runs campfires, fireplaces and furnaces: wood as fuel, the chance that wood catches, burning
 * down over time, and roasting one item batch into a result item. BurnerData holds the networked
 * state. The authority copy changes it from use events, its update loop and the snuff-out command,
 * then calls SetDirty; other copies redraw fire, light and smoke in PostDeserialize. Health is the
 * fuel level: wood adds to it, BurningUpdate drains it while lit, and zero snuffs the fire out. A
 * roast either finishes after a timeout and throws out the result, or throws the raw batch back if
 * the fire dies.
 */
using System;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

/// <summary>
/// Networked and saved state of one burner; Serialize and Deserialize must read and write the
/// fields in the same order.
/// </summary>
public class BurnerData : BuildingData
{
    public Item RoastingItem;

    public bool IsBurning;

    public float StartRoastingTime;

    public float RoastingDuration;

    public float LastBurnUpdate;

    public UID LastCookingPlayer;

    /// <summary>
    /// Probability from 0 to 1 that unlit wood catches. It is set to 1 while burning and reset to
    /// the burner's starting chance when the fire is snuffed out.
    /// </summary>
    public float Chance = 0.5f;

    public override NetDataType DataType => NetDataType.Burner;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // The flag is true when nothing is roasting. The item, start time and duration are written
        // only when it is false; Deserialize mirrors this and zeroes them otherwise.
        bool value = RoastingItem == null;
        writer.Write(value);
        if (!value)
        {
            RoastingItem.Serialize(writer);
            writer.Write(StartRoastingTime);
            writer.Write(RoastingDuration);
        }
        writer.Write(Chance);
        writer.Write(IsBurning);
        writer.Write(LastBurnUpdate);
        writer.WritePackedUInt32(LastCookingPlayer);
    }

    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        if (!reader.ReadBoolean())
        {
            RoastingItem = new Item(reader, formatVersion);
            StartRoastingTime = reader.ReadSingle();
            RoastingDuration = reader.ReadSingle();
        }
        else
        {
            RoastingItem = null;
            StartRoastingTime = 0f;
            RoastingDuration = 0f;
        }
        Chance = reader.ReadSingle();
        IsBurning = reader.ReadBoolean();
        LastBurnUpdate = reader.ReadSingle();
        LastCookingPlayer = reader.ReadPackedUInt32();
    }
}
[RequireComponent(typeof(AuraHolder))]
public class Burner : Building<BurnerData>
{
    [Header("Burner Fields")]
    [SerializeField]
    private ParticleSystem m_FireParticles;

    [SerializeField]
    private Light m_Light;

    [SerializeField]
    private GameObject m_FireRoot;

    [SerializeField]
    private SpriteRenderer m_RoastIcon;

    [SerializeField]
    private ParticleSystem m_SmokeParticles;

    [SerializeField]
    private float m_MinSmokeIntensity;

    [SerializeField]
    private float m_MaxFireHeight;

    [SerializeField]
    private Color m_SmokeColor;

    private PeriodicUpdater m_BurningUpdater;

    private AuraHolder m_AuraHolder;

    /// <summary>
    /// Chance that wood catches on a new or snuffed-out burner when no lighter is held.
    /// </summary>
    [SerializeField]
    private float m_StartingFireChance = 0.5f;

    [SerializeField]
    private float m_WarmingAuraRadius = 3f;

    [SerializeField]
    private float m_MaxLightIntensity = 1.5f;

    private const float AddedHealthPerWood = 12f;

    private const int FurnaceBurnTime = 190;

    private const float BlizzardAffectCoefficient = 6f;

    /// <summary>
    /// Health lost per unit of day-night time in normal weather. BlizzardBurnSpeed is six times
    /// this value, matching BlizzardAffectCoefficient.
    /// </summary>
    private const float SimpleBurnSpeed = 0.94736844f;

    private const float BlizzardBurnSpeed = 5.684211f;

    private const float BurnerUpdatePeriod = 0.5f;

    private const string WoodID = "Wood";

    private const string WarmingAuraID = "Warming";

    /// <summary>
    /// The burner kind comes from the building id. Furnaces and fireplaces are not affected by
    /// blizzards, and only they can roast recipes marked inFurnace.
    /// </summary>
    public bool IsFurnace => id == "Furnace";

    public bool IsFireplace => id == "Fireplace";

    public bool IsCampfire => id == "Campfire";

    public bool IsBurning => Data.IsBurning;

    public bool IsRoasting => Data.RoastingItem != null;

    /// <summary>
    /// One unit above the burner's origin, where returned items and roast results are dropped.
    /// </summary>
    private Vector3 DropPosition => base.transform.position + Vector3.up;

    private AuraHolder AuraHolder
    {
        get
        {
            if (m_AuraHolder == null)
            {
                m_AuraHolder = GetComponent<AuraHolder>();
            }
            return m_AuraHolder;
        }
    }

    public override string DebugInfo => base.DebugInfo + $"\nChance: {Data.Chance}";

    public event Action<Item> RoastingItemChanged = delegate { };

    protected override void Awake()
    {
        base.Awake();
        UsableCmd component = GetComponent<UsableCmd>();
        if (component != null)
        {
            // A plain use burns one wood taken from the inventory; a use with an item handles
            // either wood or a roast.
            component.UsedAuth += OnUsedAuth;
            component.UsedWithItemAuth += OnUsedWithItemAuth;
        }
        if (m_RoastIcon != null)
        {
            // Puts the icon half a unit above the building's area height.
            m_RoastIcon.transform.localPosition = new Vector3(0f, Area.height + 0.5f);
        }
        else if (!IsFireplace)
        {
            Debug.LogErrorFormat("m_RoastIcon on {0} in {1} not assigned", base.gameObject.name, base.name);
        }
        // Built with BurningUpdate and a 0.5 period; OnUpdate ticks it only while the fire is
        // burning.
        m_BurningUpdater = new PeriodicUpdater(BurningUpdate, 0.5f);
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // Any copy can call CmdSnuffOut; the handler calls AuthSnuffOut, which does nothing
        // without authority.
        Identity.RegisterCommandHandler<BurnerSnuffOutCmd>(SnuffOutCommandHandler);
        UpdateVisualView();
    }

    /// <summary>
    /// Health is fuel here, so running out puts the fire out rather than destroying the building.
    /// </summary>
    protected override bool DiesOnZeroHealth => false;

    public override void OnUpdate()
    {
        if (HasAuthority)
        {
            if (Data.IsBurning)
            {
                m_BurningUpdater.Update();
            }
            if (IsRoasting)
            {
                AuthUpdateRoasting();
            }
        }
    }

    private void BurningUpdate()
    {
        // Blizzards speed up burning only for burners that are neither a furnace nor a fireplace.
        bool flag = !IsFurnace && !IsFireplace && Locator.DayNightControl.WeatherController.CurrentWeather == WeatherState.Blizzard;
        // Elapsed day-night time since the last tick. After a snuff-out LastBurnUpdate is -1, so
        // the first tick after relighting drains nothing and only records the time. Example: last
        // tick at 100, now 102 → 0.947 × 2 ≈ 1.89 health lost, or about 11.37 in a blizzard.
        float num = ((Data.LastBurnUpdate > 0f) ? (Locator.DayNightControl.Time - Data.LastBurnUpdate) : 0f);
        Health.value -= (flag ? 5.684211f : 0.94736844f) * num;
        Data.LastBurnUpdate = Locator.DayNightControl.Time;
        if (Health.value <= 0f)
        {
            Health.value = 0f;
            AuthSnuffOut();
        }
        // Health and the timestamp change on every tick, so the data is marked dirty each time.
        SetDirty("BurningUpdate");
        UpdateVisualView();
    }

    private void OnDestroy()
    {
        UsableCmd component = GetComponent<UsableCmd>();
        if (component != null)
        {
            component.UsedAuth -= OnUsedAuth;
            component.UsedWithItemAuth -= OnUsedWithItemAuth;
        }
    }

    private void AuthBurn(Player player)
    {
        if (!HasAuthority)
        {
            Debug.LogError("Try to Burn Campfire without authority!");
            return;
        }
        // Chance stays at 1 while lit, so extra wood always counts as fuel.
        Data.IsBurning = true;
        Data.Chance = 1f;
        AuraHolder.CmdAddAura("Warming", m_WarmingAuraRadius, AuraTarget.All);
        Sound.CmdLoop(SoundType.Fire, 10f);
        player.QuestSystem.NotifyEvent(new QuestEvent.Custom("LightFire"));
        SetDirty();
        UpdateVisualView();
    }

    private void AuthAddFuel(Player player)
    {
        if (!HasAuthority)
        {
            return;
        }
        // Holding a Lighter raises the fuel per wood by 40%, from 12 to 16.8 health.
        bool flag = player.equipment.Tools.Any((Item t) => t != null && t.id == "Lighter");
        float num = ((!flag) ? 1f : 1.4f);
        if (Health != null)
        {
            Health.value += 12f * num;
        }
        if (Sound != null)
        {
            Sound.CmdPlay(SoundType.FireplaceStart);
        }
        // The first successful fuel also lights the fire.
        if (!Data.IsBurning)
        {
            AuthBurn(player);
        }
        SetDirty();
        UpdateVisualView();
    }

    private void GiveItemBack(Item item, Player player)
    {
        // Returns the item with an add-or-throw inventory command and gives DropPosition as the
        // throw point.
        player.Inventory.SendCommand(new InvAddOrThrowCmd
        {
            Item = item,
            DropPosition = DropPosition
        });
    }

    private void AuthSnuffOut()
    {
        if (HasAuthority)
        {
            Data.IsBurning = false;
            Data.Chance = m_StartingFireChance;
            // -1 means there was no previous tick, so BurningUpdate drains nothing on its first
            // run after relighting.
            Data.LastBurnUpdate = -1f;
            AuraHolder.CmdRemoveAura("Warming");
            Sound.CmdStop();
            SetDirty();
            UpdateVisualView();
        }
    }

    private void AuthIncreaseChance()
    {
        float chance = Data.Chance;
        // Each attempt adds a fifth of the gap between the starting chance and 1, capped at 1.
        // With the default 0.5 the chance goes 0.5 → 0.6 → 0.7 → 0.8 → 0.9 → 1.0.
        Data.Chance = Math.Min(1f, Data.Chance + (1f - m_StartingFireChance) / 5f);
        // Marked dirty only when the value moved; it does not move while already at 1, as when the
        // fire is lit.
        if (Data.Chance != chance)
        {
            SetDirty("Chance changed");
        }
    }

    private void OnUsedAuth(Player player)
    {
        // The wood is removed whether or not it catches.
        if (player.Inventory.CountTotal("Wood") >= 1)
        {
            player.Inventory.SendCommand(new InvRemoveItemCmd
            {
                Item = new Item("Wood")
            });
            bool flag = player.equipment.Tools.Any((Item t) => t != null && t.id == "Lighter");
            float num = ((!flag) ? 0f : 0.25f);
            // A Lighter adds 0.25 to the roll. Example: chance 0.5 with a lighter succeeds when
            // Random.value < 0.75. While burning, the roll is skipped and the wood always counts
            // as fuel.
            if (Data.IsBurning || UnityEngine.Random.value < Data.Chance + num)
            {
                AuthAddFuel(player);
            }
            AuthIncreaseChance();
            // An ItemRoastedCmd naming the player is sent for wood as well.
            this.SendCommand(new ItemRoastedCmd
            {
                Receiver = player.UID,
                Item = new Item("Wood")
            });
        }
    }

    private void OnUsedWithItemAuth(Player player, Item item)
    {
        if (item == null)
        {
            return;
        }
        if (item.id == "Wood")
        {
            bool flag = player.equipment.Tools.Any((Item t) => t != null && t.id == "Lighter");
            float num = ((!flag) ? 0f : 0.25f);
            if (Data.IsBurning || UnityEngine.Random.value < Data.Chance + num)
            {
                AuthAddFuel(player);
            }
            AuthIncreaseChance();
            // One wood is taken from the offered stack and the rest goes back to the player.
            item.Count--;
            GiveItemBack(item, player);
            this.SendCommand(new ItemRoastedCmd
            {
                Receiver = player.UID,
                Item = new Item("Wood")
            });
        }
        else if (!AuthRoast(player, item))
        {
            GiveItemBack(item, player);
        }
    }

    private void SnuffOutCommandHandler(BurnerSnuffOutCmd cmd)
    {
        AuthSnuffOut();
    }

    public bool AuthRoast(Player player, Item item)
    {
        if (!HasAuthority)
        {
            Debug.LogErrorFormat("Try to Roast item({0}) by {1} without authority", item.id, player.id);
            return false;
        }
        // Only one batch roasts at a time, and only on a lit fire.
        if (IsRoasting || !Data.IsBurning)
        {
            return false;
        }
        if (!BurningSystem.instance.burneds.ContainsKey(item.id))
        {
            return false;
        }
        Burned burned = BurningSystem.instance.burneds[item.id];
        // Recipes marked inFurnace need a furnace or a fireplace.
        if (burned.inFurnace && !IsFurnace && !IsFireplace)
        {
            return false;
        }
        PlayerInventory inventory = player.Inventory;
        // Refuses only when neither the offered stack nor the inventory count returned for this id
        // and stack reaches the batch size.
        if (burned.itemCount > item.Count && burned.itemCount > inventory.GetTotalItemCount(item.id, (int)item.Count))
        {
            return false;
        }
        Data.LastCookingPlayer = player.uid;
        Data.RoastingItem = item.CopyItem();
        Data.RoastingItem.Count = burned.itemCount;
        // Example with a batch size of 3: offering 1 leaves -2, so 2 more are removed from the
        // inventory. Offering 5 leaves 2, which are given back. Offering 3 leaves 0 and sends
        // nothing.
        item.Count -= burned.itemCount;
        if (item.Count < 0)
        {
            inventory.SendCommand(new InvRemoveItemCmd
            {
                Item = new Item(item.id, -(int)item.Count)
            });
        }
        else if (item.Count > 0)
        {
            GiveItemBack(item, player);
        }
        Data.StartRoastingTime = StartTimeout();
        // A furnace halves the recipe time, for example 20 becomes 10.
        Data.RoastingDuration = (IsFurnace ? (burned.duration / 2f) : burned.duration);
        SetDirty();
        // Raised on the authority copy here; other copies raise it from PostDeserialize.
        this.RoastingItemChanged(Data.RoastingItem);
        this.SendCommand(new ItemRoastedCmd
        {
            Receiver = player.UID,
            Item = Data.RoastingItem
        });
        return true;
    }

    private void AuthUpdateRoasting()
    {
        if (HasAuthority && IsRoasting)
        {
            // If the fire went out mid-roast, the raw batch is thrown out as loot.
            if (!Data.IsBurning)
            {
                AuthRoastingFailure();
            }
            else if (AuthCheckTimeout(ref Data.StartRoastingTime, Data.RoastingDuration))
            {
                AuthRoastingSuccess();
            }
        }
    }

    private void AuthRoastingSuccess()
    {
        if (!HasAuthority)
        {
            return;
        }
        // The result comes from the recipe of the roasting item. It is thrown with 2 upward speed
        // and a random 0.3–0.5 sideways speed, in either direction, on both x and z.
        Item item = new Item(BurningSystem.instance.burneds[Data.RoastingItem.id].resultId);
        ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, item, DropPosition, Quaternion.identity, UID, false, new Vector3((UnityEngine.Random.Range(0, 2) != 0) ? UnityEngine.Random.Range(0.3f, 0.5f) : UnityEngine.Random.Range(-0.5f, -0.3f), 2f, (UnityEngine.Random.Range(0, 2) != 0) ? UnityEngine.Random.Range(0.3f, 0.5f) : UnityEngine.Random.Range(-0.5f, -0.3f)));
        Data.RoastingItem = null;
        Sound.CmdPlay(SoundType.FireplaceStart);
        // Rewards are skipped when the last cooking player can no longer be found.
        Player player = Locator.ObjectCreator.Get<Player>(Data.LastCookingPlayer);
        if (player != null)
        {
            // Any result whose id contains "Meat" counts toward the achievement.
            if (item.id.Contains("Meat"))
            {
                player.SteamAchievements.UpdateCounter(AchievementType.MEAT, 1, AchievementUpdateType.Increase);
            }
            if (item.id == "Torch")
            {
                player.Tutorial.CraftTorchStep.CmdComplete();
            }
            player.QuestSystem.NotifyEvent(new QuestEvent.Roast(item.id));
            player.NewTutorial.CmdNotifyEvent(new TutorialEvent(TutorialEventType.Roast, item.id));
        }
        SetDirty();
        this.RoastingItemChanged(null);
    }

    private void AuthRoastingFailure()
    {
        if (HasAuthority)
        {
            ItemModel<ItemModelData>.ThrowLoot(Locator.ObjectCreator, Data.RoastingItem, DropPosition, UID);
            Data.RoastingItem = null;
            Sound.CmdPlay(SoundType.FireplaceStart);
            SetDirty();
            this.RoastingItemChanged(null);
        }
    }

    public override void PrepareView()
    {
        base.PrepareView();
        // Each PrepareView sends a snuff-out command, so the burner is put out here.
        CmdSnuffOut();
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        UpdateVisualView();
        this.RoastingItemChanged(Data.RoastingItem);
    }

    private void UpdateVisualView()
    {
        float health = healthPercent;
        if (m_FireParticles != null)
        {
            // The fire particles rise in proportion to the remaining fuel.
            m_FireParticles.transform.localPosition = Vector3.up * m_MaxFireHeight * health;
        }
        else if (!IsFireplace)
        {
            Debug.LogErrorFormat("m_FireParticles on {0} in {1} not assigned", base.gameObject.name, base.name);
        }
        // Maps health 0..1 to a light factor from 1/2.25 to 1. At 0.5 health the factor is 0.5 +
        // 0.5/2.25 ≈ 0.72, so the default max of 1.5 gives about 1.08.
        float lightFactor = health + (1f - health) / 2.25f;
        if (m_Light != null)
        {
            m_Light.intensity = m_MaxLightIntensity * lightFactor;
        }
        else if (!IsFireplace)
        {
            Debug.LogErrorFormat("m_LightIntensity on {0} in {1} not assigned", base.gameObject.name, base.name);
        }
        // Smoke brightness goes linearly from m_MinSmokeIntensity at zero health to 1 at full
        // health.
        float smokeFactor = m_MinSmokeIntensity + health * (1f - m_MinSmokeIntensity);
        if (m_SmokeParticles != null)
        {
            ParticleSystem.MainModule main = m_SmokeParticles.main;
            main.startColor = m_SmokeColor * smokeFactor;
        }
        else if (!IsFurnace && !IsFireplace)
        {
            Debug.LogErrorFormat("m_SmokeParticles on {0} in {1} not assigned", base.gameObject.name, base.name);
        }
        if (m_FireRoot != null)
        {
            m_FireRoot.SetActive(Data.IsBurning);
        }
        else if (!IsFireplace)
        {
            Debug.LogErrorFormat("m_FireRoot on {0} in {1} not assigned", base.gameObject.name, base.name);
        }
    }

    public void CmdSnuffOut()
    {
        BurnerSnuffOutCmd cmd = new BurnerSnuffOutCmd();
        this.SendCommand(cmd);
    }

    /// <summary>
    /// Uses the same recipe and furnace checks as AuthRoast, without the authority, burning or
    /// batch-size checks.
    /// </summary>
    public bool CanBeRoasted(Item item)
    {
        if (item == null)
        {
            return false;
        }
        BurningSystem.instance.burneds.TryGetValue(item.id, out var value);
        if (value == null || (value.inFurnace && !IsFurnace && !IsFireplace))
        {
            return false;
        }
        return true;
    }
}
