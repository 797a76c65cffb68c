/*
 * Crafting for a player. Recipes are copied from a CraftSystemData asset at Awake and can be
 * filtered by category and by held quest items. Ingredient amounts come from Ingredient.BonusCount
 * scaled by the player's CraftCost stat, and are counted and removed across one or more
 * inventories, the player's own by default. AuthCraft needs authority and rechecks CanCraft.
 * Inside a client transaction over those inventories it removes the ingredients, adds the crafted
 * item to the player's inventory, reports analytics and raises OnItemCrafted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using KeyValueStorage;
using NetObjects;

[RequireComponent(typeof(Player)), DisallowMultipleComponent]
public class CraftSystem : NetBehaviourWithoutData, IEnumerable<Reciept>
{
    /// <summary>
    /// The empty default handler lets Invoke run without a null check.
    /// </summary>
    public event Action<Reciept, Item> OnItemCrafted = (a, b) => { };

    private Player m_Player;
    [SerializeField]
    private CraftSystemData m_Data;
    private List<Reciept> m_Reciepts;

    private void Awake()
    {
        m_Player = GetComponent<Player>();
        m_Reciepts = new List<Reciept>(m_Data);
    }

    public IEnumerator<Reciept> GetEnumerator()
    {
        return m_Reciepts.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return m_Reciepts.GetEnumerator();
    }

    public List<Reciept> GetRecieptsForCategory(CraftType t)
    {
        // Recipes with an empty RequiredQuestItem skip the quest check; the rest need that id
        // among the quest system's items.
        List<string> questItems = Locator.QuestSystem.QuestItems.Select(i => i.id).ToList();

        return m_Reciepts
            .Where(r => r.Type == t)
            .Where(r => r.RequiredQuestItem == string.Empty || questItems.Contains(r.RequiredQuestItem))
            .ToList();
    }

    public Reciept GetReciept(string id)
    {
        return m_Reciepts.FirstOrDefault(r => r.Id == id);
    }

    public bool CanCraft(string recieptId)
    {
        return CanCraft(recieptId, m_Player.Inventory);
    }

    public bool CanCraft(string recieptId, params IInventory[] inventories)
    {
        // Without authority this answers false instead of throwing, unlike AuthCraft.
        if (!HasAuthority)
            return false;
        if (string.IsNullOrEmpty(recieptId))
            throw new ArgumentException("Reciept id can't be null");
        var reciept = GetReciept(recieptId);
        if (reciept == null)
            throw new NullReferenceException("Can't find reciept with id " + recieptId);

        // Set when the player's inventory has an empty slot or holds a stack no larger than an
        // ingredient's required amount. For example, 2 of an ingredient that needs 3 counts. Only
        // the player's inventory is inspected, whatever inventories are passed.
        bool partialCraftSpace = false;
        foreach (var it in m_Player.Inventory)
        {
            if (it == null)
            {
                partialCraftSpace = true;
                continue;
            }
            foreach (var ing in reciept.Ingredients)
            {
                if (it.id == ing.Id && it.Count <= ing.BonusCount(m_Player.GetStat(StatType.CraftCost).AsPercentage))
                {
                    partialCraftSpace = true;
                }
            }
        }

        // Space is tested for one unit of the plain recipe id.
        bool haveSpace = m_Player.Inventory.CanFitAll(new Item(recieptId, 1)) || partialCraftSpace;
        return haveSpace && HasEnoughResources(recieptId, inventories);
    }

    public bool HasEnoughResources(string recieptId)
    {
        return HasEnoughResources(recieptId, m_Player.Inventory);
    }

    public bool HasEnoughResources(string recieptId, params IInventory[] inventories)
    {
        // For each scaled ingredient, sums its count over all inventories: needing 4 with 3 in one
        // inventory and 2 in another passes with 5.
        return ItemsForReciept(recieptId, m_Player).All(ingridient => inventories.Aggregate(0, (sum, inv) => sum + inv.CountTotal(ingridient.id)) >= ingridient.Count);
    }

    public void AuthCraft(string recieptId)
    {
        AuthCraft(recieptId, m_Player.Inventory);
    }

    public void AuthCraft(string recieptId, params IInventory[] inventories)
    {
        if (!HasAuthority)
            throw new Exception("You dount have authority over " + gameObject.name + " object with id " + UID);
        if (string.IsNullOrEmpty(recieptId))
            throw new ArgumentException("Reciept id can't be null");
        var reciept = GetReciept(recieptId);
        if (reciept == null)
            throw new NullReferenceException("Can't find reciept with id " + recieptId);
        // An uncraftable recipe returns silently here, while bad ids and missing authority throw
        // above.
        if (!CanCraft(recieptId, inventories))
            return;
        string id = reciept.Id;
        // When the recipe's CharacterPostfix equals the player's character, the enum's name is
        // appended to the item id; the Bandage achievement counter moves only in this branch.
        if (reciept.CharacterPostfix == m_Player.Character)
        {
            id += reciept.CharacterPostfix.ToString();
            if (reciept.Id == "Bandage")
            {
                m_Player.SteamAchievements.UpdateCounter(AchievementType.DOCTOR, 1, AchievementUpdateType.Increase);
            }
        }
        var craftedItem = new Item(id, reciept.Count);
        // Durability is scaled by the ItemDurability stat and rounded: healthMax 100 with 0.9
        // gives 90.
        craftedItem.health = Mathf.Round(craftedItem.healthMax*m_Player.GetStat(StatType.ItemDurability).AsPercentage);
        // A deferred LINQ query, so the ingredient counts are computed when the transaction
        // callback enumerates it.
        var ingridients = ItemsForReciept(recieptId, m_Player);
        Locator.Client.TryTransactionSimple(inventories.Select(inv => inv.Model.uid), () =>
        {
            foreach (var ingridient in ingridients)
            {
                int toRemoveCount = ingridient.Count;
                foreach (var inv in inventories)
                {
                    // The returned value is used as the amount still to remove and carries over to
                    // the next inventory, stopping at zero.
                    toRemoveCount = inv.AuthRemove(ingridient.id, toRemoveCount);
                    if (toRemoveCount == 0)
                        break;
                }
            }
            // The result is added and the event raised only once the ingredients are removed.
            m_Player.Inventory.AuthAdd(craftedItem);
            MainAnalytic.WorkshopItemCrafted(m_Player, craftedItem);
            OnItemCrafted.Invoke(reciept, craftedItem);
        }, () =>
        {
            // On failure the craft only logs an error and raises no event.
            Debug.LogError("Transaction for craft from inventories failed");
        });
    }

    public IEnumerable<RequiredIngredientSnapshot> RequiredItems(string recieptId)
    {
        return RequiredItems(recieptId, m_Player.Inventory);
    }

    public IEnumerable<RequiredIngredientSnapshot> RequiredItems(string recieptId, params IInventory[] inventories)
    {
        if (string.IsNullOrEmpty(recieptId))
            throw new ArgumentException("Reciept id can't be null");
        var reciept = GetReciept(recieptId);
        if (reciept == null)
            throw new NullReferenceException("Can't find reciept with id " + recieptId);
        // Each snapshot gets the CraftCost-scaled count for its ingredient, together with the
        // given inventories.
        return ItemsForReciept(recieptId, m_Player).Select(i => new RequiredIngredientSnapshot(i.id, i.Count, inventories));
    }

    private IEnumerable<Item> ItemsForReciept(string recieptId, Player player)
    {
        if (string.IsNullOrEmpty(recieptId))
            throw new ArgumentException("Reciept id can't be null");
        var reciept = GetReciept(recieptId);
        if (reciept == null)
            throw new NullReferenceException("Can't find reciept with id " + recieptId);
        return reciept.Ingredients.Select(i => new Item(i.Id, IngredientItemCount(i, player)));
    }

    private int IngredientItemCount(Ingredient i, Player player)
    {
        return i.BonusCount(player.GetStat(StatType.CraftCost).AsPercentage);
    }
}
