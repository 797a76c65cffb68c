/*
 * Loads the burn recipes from the Data/Burning XML resource into a dictionary keyed by input item
 * id. The instance property builds this the first time it is read. Each Burned element becomes a
 * Burned record holding the input id and count, the result id, a duration and the inFurnace flag.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

#region Burned
public class Burned
{
    public string itemId;
    public int itemCount;
    public string resultId;
    public float duration;
    public bool inFurnace;
}
#endregion

public class BurningSystem
{
    private const string path = "Data/Burning";
    public Dictionary<string, Burned> burneds = new Dictionary<string, Burned>();

    #region Singleton Property
    private static BurningSystem _instance;
    public static BurningSystem instance
    {
        get
        {
            if (_instance != null)
                return _instance;
            return _instance = new BurningSystem();
        }
    }
    #endregion
    
    #region Constructor
    private BurningSystem()
    {
        var xml = new XmlDocument();
        xml.InnerXml = Resources.Load<TextAsset>(path).text;

        // GetElementsByTagName matches Burned elements at any depth, not only direct children of
        // the root.
        var nodeListBurned = xml.GetElementsByTagName("Burned");
        foreach(XmlNode node in nodeListBurned)
        {
            var burned = new Burned { itemCount = 1, inFurnace = false };

            foreach(XmlAttribute attr in node.Attributes)
            {
                // Attributes with any other name are skipped without a message.
                switch (attr.Name) {
                case "itemId":
                    burned.itemId = attr.Value;
                    break;
                case "resultId":
                    burned.resultId = attr.Value;
                    break;
                case "duration":
                    // The invariant culture makes "2.5" parse as 2.5 whatever the device locale.
                    // int.Parse and bool.Parse below throw on malformed text.
                    burned.duration = float.Parse(attr.Value, CultureInfo.InvariantCulture);
                    break;
                case "itemCount":
                    burned.itemCount = int.Parse(attr.Value);
                    break;
                case "inFurnace":
                    burned.inFurnace = bool.Parse(attr.Value);
                    break;
                }   
            }
            // Add throws on a repeated or missing itemId, so every element needs a unique itemId.
            burneds.Add(burned.itemId, burned);
        }
    }
    #endregion
}
