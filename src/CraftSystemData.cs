/*
 * A ScriptableObject asset holding the recipe list, plus the serializable Ingredient and Reciept
 * definitions it stores; enumerating the asset yields its recipes in stored order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using KeyValueStorage;

[CreateAssetMenu(fileName = "CraftSystemData", menuName = "Data/CraftSystemData", order = 1)]
public class CraftSystemData : ScriptableObject, IEnumerable<Reciept>
{
    [SerializeField]
    private List<Reciept> m_Receipts = new List<Reciept>();

    public IEnumerator<Reciept> GetEnumerator()
    {
        return m_Receipts.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return m_Receipts.GetEnumerator();
    }
}

[Serializable]
public class Ingredient
{
    public string Id;
    public bool IsResource;
    public int BaseCount;

    public int BonusCount(float bonus)
    {
        // Resources scale by the bonus and others keep BaseCount, never below 1: 10 × 0.8 gives 8,
        // and 3 × 0.1 rounds to 0, then rises to 1.
        return Mathf.Max((IsResource ? Mathf.RoundToInt(BaseCount * bonus) : BaseCount), 1);
    }
}

[Serializable]
public class Reciept
{
    public string Id;
    public CraftType Type;
    public int Level;
    public float Experience;
    public List<Ingredient> Ingredients;
    /// <summary>
    /// Matched against the player's character in AuthCraft to choose a character-specific item id.
    /// </summary>
    public PlayerCharacter CharacterPostfix;
    public int Count = 1;
    public string RequiredQuestItem = string.Empty;
}
