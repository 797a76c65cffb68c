/*
 * Asset holding garden item settings and kitchen recipes, with lookups by item id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Kitchen", menuName = "Data/Kitchen", order = 3)]
public class GardenSystem : ScriptableObject
{
    [SerializeField]
    public List<GardenItem> items;
    [SerializeField]
    public List<KitchenRecipe> recipes;

    /// <summary>
    /// Returns the growUpTime of the first item with a matching id, or -1 when none matches.
    /// GardenController treats this value as a number of days.
    /// </summary>
    public int GetDayCount(string id)
    {
        var result = items.FirstOrDefault(x => x.id == id);

        if(result != null)
        {
            return result.growUpTime;
        }

        return -1;
    }

    public int GetVegetableCount(string id)
    {
        var result = items.FirstOrDefault(x => x.id == id);

        if(result != null)
        {
            return result.vegetableCount;
        }

        return -1;
    }
}
