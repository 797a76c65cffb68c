/*
 * An asset that describes a vault's loot: sounds, a range of slot counts, weighted loot entries,
 * and caps per category and on total value. RollSlotsCount picks how many slots to fill, and
 * RollItem is then called once per slot. The caller passes the categories string returned by the
 * previous call back into the next one, and an empty string starts a new vault. The weights for
 * each vault are copied from the loot list, reduced by 20 after each pick, and set to zero for
 * categories that are full or for items that would push the value over its limit. The runtime
 * fields live on the asset, so every user of the same asset instance shares them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

[CreateAssetMenu(fileName = "VaultLootTemplate", menuName = "Data/VaultLootTemplate", order = 1)]
public class VaultLootTemplate : ScriptableObject
{
    public string StuckSound;
    public string UnlockSound;
    public string OpenSound;

    /// <summary>
    /// The Range attributes only limit values entered in the Inspector.
    /// </summary>
    [SerializeField, Space, Range(0, 15)] private int m_MinSlots;
    [SerializeField, Range(0, 15)] private int m_MaxSlots;
    [SerializeField, Range(0, 1000)] private int m_MaxValueSum; 
    /// <summary>
    /// Each occurrence of a category character in this string allows one pick of that category per
    /// vault.
    /// </summary>
    [SerializeField] private string m_CategoryMax;
    [SerializeField] private List<PossibleVaultItemEntry> m_LootList;
    /// <summary>
    /// Percentage used by the empty-slot roll in RollItem.
    /// </summary>
    [SerializeField, Range(0, 100)] private int m_EmptySlotPercentage;

    /// <summary>
    /// Runtime-only working copies and counters, kept across calls and not saved with the asset.
    /// </summary>
    [NonSerialized] private List<PossibleVaultItemEntry> m_CurrentLootList;
    [NonSerialized] private List<PossibleVaultItemEntry> m_CurrentLootByCategoryList;
    [NonSerialized] private int m_Hits;

    [NonSerialized] private int m_CurrentSumValue;

    public int RollSlotsCount(RandomNumberGenerator rng)
    {
        // An inverted range yields zero slots.
        if(m_MaxSlots < m_MinSlots)
            return 0;

        // The +1 lets a generator with an exclusive upper bound return m_MaxSlots.
        return rng(m_MinSlots, m_MaxSlots + 1);
    }

    public Item RollItem(RandomNumberGenerator rng, string categoriesRolled, out bool isRare, out string categoriesRolledUpdated)
    {
        isRare = false;
        categoriesRolledUpdated = categoriesRolled;

        if (m_LootList.Count == 0)
            return null;

        // Because the test is <=, a roll equal to the percentage is also empty; with 30, any roll
        // from 0 through 30 gives an empty slot.
        if (rng(0, 100) <= m_EmptySlotPercentage)
            return null;

        if (m_CurrentLootList == null)
            m_CurrentLootList = new List<PossibleVaultItemEntry>(m_LootList);

        // Once hits reach three quarters of the list length (integer division, so 7 for 10
        // entries), every entry is restored from m_LootList.
        if (m_Hits >= m_CurrentLootList.Count * 3 / 4)
        {
            for (int i = 0; i < m_CurrentLootList.Count; i++)
                m_CurrentLootList[i] = m_LootList[i];
        }

        int total;
        int current;
        int index;

        // A non-empty string means this roll continues the current vault.
        if (categoriesRolled.Length > 0)
        {
            for (int i = 0; i < m_CurrentLootByCategoryList.Count; i++)
            {
                // An entry's chance drops to zero if its category has used up its allowance, or if
                // its value would push the sum past 1.25 times the maximum; with a maximum of 100
                // and a sum of 90, an entry worth 40 (130 > 125) is excluded.
                if (categoriesRolled.Count(f => f == m_CurrentLootByCategoryList[i].Category) >= m_CategoryMax.Count(f => f == m_CurrentLootByCategoryList[i].Category) || 
                                                                                                        m_CurrentSumValue + m_CurrentLootByCategoryList[i].Value > m_MaxValueSum * 1.25)
                {
                    var entry = m_CurrentLootByCategoryList[i];
                    entry.Chance = 0;
                    // The edited entry is written back into the list so the change is kept.
                    m_CurrentLootByCategoryList[i] = entry;
                }
            }
        }
        else
        {
            // First roll for a vault: the working weights are copied fresh and the value sum is
            // reset.
            m_CurrentLootByCategoryList = new List<PossibleVaultItemEntry>(m_CurrentLootList);
            categoriesRolled += "_";
            m_CurrentSumValue = 0;
        }

        total = m_CurrentLootByCategoryList.Sum(x => x.Chance);
        // Draws a value from 0 to the total weight, which selects an entry by cumulative ranges.
        int value = rng(0, total + 1);

        current = 0;
        for (int i = 0; i < m_CurrentLootByCategoryList.Count; ++i)
        {
            PossibleVaultItemEntry entry = m_CurrentLootByCategoryList[i];
            // Ranges are half-open, so entries with chance 0 can never match; with chances 50 and
            // 30 the ranges are [0,50) and [50,80), and a draw of 80 matches nothing and falls
            // through to null.
            if (current <= value && value < current + entry.Chance)
            {
                if (String.IsNullOrEmpty(entry.ItemId))
                {
                    Debug.LogError("Empty item entry!");
                    return null;
                }
                
                Debug.Log(string.Format("{0}: rng = {1}/{2}, item = {3} ({4} - {5})", name, value, total, entry.ItemId, current, current + entry.Chance));

                // Lowers this entry's weight by 20 for the rest of the vault, making repeat picks
                // less likely.
                entry.Chance -= 20;
                m_CurrentLootByCategoryList[i] = entry;
                m_Hits++;
                m_CurrentSumValue += entry.Value;
                // The item is flagged rare if the entry is rare or the vault's value cap has been
                // reached.
                if(entry.Rare || m_CurrentSumValue >= m_MaxValueSum)
                    isRare = true;
                // Records the category so the next call can count it against m_CategoryMax.
                categoriesRolledUpdated += entry.Category.ToString();
                return new Item(entry.ItemId, entry.SpawnCount);
            }      

            current += entry.Chance;
        }

        return null;
    }

    /// <summary>
    /// The meaning of the bounds (inclusive or exclusive) is set by the generator the caller
    /// supplies.
    /// </summary>
    public delegate int RandomNumberGenerator(int min, int max);
}
