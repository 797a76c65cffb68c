/*
 * Serializable data for kitchen recipes and garden item settings, plus Vegetable, the planted-crop
 * record that is written to and read from the network.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class KitchenRecipe
{
    public string id;
    public List<KitchenRecipeItem> items;
};

[Serializable]
public class KitchenRecipeItem
{
    public string itemId;
    public int count;
};

[Serializable]
public class GardenItem
{   
    public string id;
    public int growUpTime;
    public int vegetableCount;
};

[Serializable]
public class Vegetable : IVegetableReadOnly
{   
    public string Id { get; set; }
    
    public float Time { get; set; }

    public int Count { get; set; }
    public int MaxCount { get; set; }

    public Vegetable(string id, float time, int count)
    {
        Id = id;
        Time = time;
        // A new crop starts full, with Count equal to MaxCount until something changes it.
        MaxCount = Count = count;
    }

    // For deserializer
    private Vegetable()
    {
    }

    /// <summary>
    /// Reads the fields in the same order Serialize writes them: Id, Time, Count, MaxCount.
    /// </summary>
    public static Vegetable Deserialize(Transport.NetworkReader reader)
    {
        Vegetable res = new Vegetable();

        res.Id = reader.ReadString();
        res.Time = reader.ReadSingle();
        res.Count = reader.ReadByte();
        res.MaxCount = reader.ReadByte();

        return res;
    }

    public static void Serialize(Transport.NetworkWriter writer, Vegetable instance)
    {
        writer.Write(instance.Id);
        writer.Write(instance.Time);
        // Count and MaxCount each travel as one byte, so they must stay within 0 to 255 to arrive
        // unchanged.
        writer.Write((byte)instance.Count);
        writer.Write((byte)instance.MaxCount);
    }

    public override string ToString()
    {
        return "ID: " + Id + " TIME: " + Time + " COUNT: " + Count + "/" + MaxCount;
    }
}
