/*
 * Decides on each kill whether one configured drop appears, starting from a 0–100 chance and
 * adjusting it by the killer's active effects and skill levels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[System.Serializable]
public class ItemDrop
{
    public string id;
    [Header("For type 'Item', learned skills not affected on chance, otherwise extra chance will be added"), Range(0, 100)]
    public int chance;
    public DropType type = DropType.Item;
    [Header("Value for 'Droppable' type")]
    public int huntLvlForDrop;
    public bool RollDrop(IEnumerable<Effect> effects, Player killer)
    {
        if (type == DropType.Item)
        {
            // Random.Range(0, 100) returns 0–99, so a chance of 30 drops on 30 of the 100 values.
            return chance > Random.Range(0, 100);
        }
        else if (type == DropType.Droppable)
        {
            // Check if this drop is presented in effects
            if (!effects.Any(e => e.Id == id + "Drop")) { return false; }

            // A killer whose matching skill level is below huntLvlForDrop gets nothing; a killer
            // without that skill entry passes.
            if (killer != null)
            {
                foreach (var skill in killer.Skills)
                {
                    if (skill.Key == id + "Drop" && skill.Value < huntLvlForDrop)
                    {
                        return false;
                    }
                }
            }
        }
        var hasBoneKnife = effects.Any(e => e.Id == "BoneKnife");
        if (type == DropType.BoneKnife && !hasBoneKnife) // for bone knife drop
        {
            return false;
        }


        if (effects.Any(e => e.Id == id + "Master") && killer != null) // hunter with skill
        {
            foreach (var skill in killer.Skills)
            {
                if (skill.Key == id + "Master")
                {
                    // Each level adds 20% of the base chance, using integer division. For example,
                    // chance 30 at level 2 gives 30*40/100 = 12 extra, for 42 in total.
                    int upgPersent = skill.Value * 20; // 20% extra for every skill upgrade
                    float extraChance = chance * upgPersent / 100;
                    return (chance + extraChance) > Random.Range(0, 100);
                }
            }
         }
        
        // A bone knife doubles the chance for every type except BoneKnife itself.
        return (type != DropType.BoneKnife && hasBoneKnife ? 2 : 1) * chance > UnityEngine.Random.Range(0, 100); // for bone knife increase drop chance
    }
}
