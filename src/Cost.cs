/*
 * Build price per resource type, held in anti-cheat obscured ints and scaled by the player's
 * BuildCost stat percent. GetAmount is the single source of each scaled amount. CanPay, Pay and
 * Return all walk every ResourceType value through it, so their results agree as long as the stat
 * doesn't change between calls. Overloads taking extra inventories check and pay from them in the
 * given order.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

[Serializable]
public class Cost
{
    [SerializeField] private ObscuredInt wood;
    [SerializeField] private ObscuredInt stone;
    [SerializeField] private ObscuredInt iron;
    [SerializeField] private ObscuredInt steel;
    [SerializeField] private ObscuredInt bone;
    [SerializeField] private ObscuredInt tendon;
    [SerializeField] private ObscuredInt leather;
    [SerializeField] private ObscuredInt skinflap;
    [SerializeField] private ObscuredInt fat;
    [SerializeField] private ObscuredInt crystal;
    [SerializeField] private ObscuredInt darkcrystal;

    /// <summary>
    /// BuildCost is a percentage: 80 gives 0.8, so a base cost of 10 wood becomes 8.
    /// </summary>
    public float GetFactor(Player visitor)
    {
        return visitor.GetStat(StatType.BuildCost).value / 100.0f;
    }

    /// <summary>
    /// Types without a field fall through to 0, so they never block CanPay and remove or add
    /// nothing.
    /// </summary>
    public int GetAmount(ResourceType type, Player visitor)
    {
        switch (type)
        {
            case ResourceType.Wood:
                return Mathf.RoundToInt(wood * GetFactor(visitor));
            case ResourceType.Stone:
                return Mathf.RoundToInt(stone * GetFactor(visitor));
            case ResourceType.Iron:
                return Mathf.RoundToInt(iron * GetFactor(visitor));
            case ResourceType.Steel:
                return Mathf.RoundToInt(steel * GetFactor(visitor));
            case ResourceType.Bone:
                return Mathf.RoundToInt(bone * GetFactor(visitor));
            case ResourceType.Tendon:
                return Mathf.RoundToInt(tendon * GetFactor(visitor));
            case ResourceType.Leather:
                return Mathf.RoundToInt(leather * GetFactor(visitor));
            case ResourceType.SkinFlap:
                return Mathf.RoundToInt(skinflap * GetFactor(visitor));
            case ResourceType.Fat:
                return Mathf.RoundToInt(fat * GetFactor(visitor));
            case ResourceType.Crystal:
                return Mathf.RoundToInt(crystal * GetFactor(visitor));
            case ResourceType.DarkCrystal:
                return Mathf.RoundToInt(darkcrystal * GetFactor(visitor));
        }
        return 0;
    }

    /// <summary>
    /// Removes from the visitor's own inventory only; CanPay is not consulted here.
    /// </summary>
    public void Pay(Player visitor)
    {
        if (visitor.Inventory.HasAuthority == false)
        {
            Debug.LogError("No authority over inventory " + visitor.Inventory.UID);
            return;
        }

        foreach (ResourceType scrapType in Enum.GetValues(typeof(ResourceType)))
        {
            visitor.Inventory.AuthRemove(scrapType.ToString(), GetAmount(scrapType, visitor));
        }
    }

    /// <summary>
    /// Each AuthRemove returns what it could not take, and that remainder is carried to the next
    /// inventory until nothing remains. The authority check covers the visitor's inventory, not the
    /// passed ones.
    /// </summary>
    public void Pay(Player visitor, params IInventory[] inventories)
    {
        if (visitor.Inventory.HasAuthority == false)
        {
            Debug.LogError("No authority over inventory " + visitor.Inventory.UID);
            return;
        }

        foreach (ResourceType scrapType in Enum.GetValues(typeof(ResourceType)))
        {
            int remainedCost = GetAmount(scrapType, visitor);
            foreach (IInventory inventory in inventories)
            {
                remainedCost = inventory.AuthRemove(scrapType.ToString(), remainedCost);
                if (remainedCost == 0)
                    break;
            }
        }
    }

    /// <summary>
    /// Adds back amounts recomputed from the current stat, so a BuildCost change since paying
    /// changes the refund.
    /// </summary>
    public void Return(Player visitor)
    {
        if (visitor.Inventory.HasAuthority == false)
        {
            Debug.LogError("No authority over inventory " + visitor.Inventory.UID);
            return;
        }

        foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
            visitor.Inventory.AuthAdd(new Item(resourceType.ToString(), GetAmount(resourceType, visitor)));
    }

    public bool CanPay(Player visitor)
    {
        foreach (ResourceType res in Enum.GetValues(typeof(ResourceType)))
            if (visitor.Inventory.CountTotal(res.ToString()) < GetAmount(res, visitor))
                return false;
        return true;
    }

    /// <summary>
    /// Counts are summed across the inventories, stopping early once the need is met; a type is
    /// short only if all of them together fall below it.
    /// </summary>
    public bool CanPay(Player visitor, params IInventory[] inventories)
    {
        foreach (ResourceType res in Enum.GetValues(typeof(ResourceType)))
        {
            int amountNeeded = GetAmount(res, visitor);
            int amountFound = 0;
            foreach (IInventory inventory in inventories)
            {
                amountFound += inventory.CountTotal(res.ToString());
                if (amountFound >= amountNeeded)
                    break;
            }
            if (amountFound < amountNeeded)
                return false;
        }
        return true;
    }
}
