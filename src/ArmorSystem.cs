/*
 * Loads armor entries from an XML resource once, when the singleton is constructed, into a
 * dictionary keyed by armor id. It then answers lookups of each armor's backpack id and arms flag.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ArmorSystem : Singleton<ArmorSystem> {

	public const string meshPath = "Prefabs/Backpacks/";

	private const string dataPath = "Data/ArmorList";

    private Dictionary<string, ArmorItem> dict;

    public ArmorSystem() {
        Parse();
    }

	private void Parse() {
		TextAsset textAsset = Resources.Load<TextAsset> (dataPath);
		XmlDocument xml = new XmlDocument ();
		xml.InnerXml = textAsset.text;
		XmlNodeList nodelist = xml.GetElementsByTagName("Armor");
        dict = new Dictionary<string, ArmorItem>();
        string id = "", backId = "";
        bool arms = true;
		foreach (XmlNode xn in nodelist) {
            arms = true;
            foreach (XmlAttribute attr in xn.Attributes) {
				switch(attr.Name) {
				    case "id": 
						id = attr.Value;
					break;
					case "backpack":
                        backId = attr.Value;
					break;
                    case "arms":
                        // Any value other than "0" counts as true, and a node without this
                        // attribute stays true because the flag is reset for each node.
                        arms = (attr.Value != "0") ? true : false;
                        break;
				}
			}
            // A repeated id makes Dictionary.Add throw.
            dict.Add(id, new ArmorItem {id = id, backpackId = backId, arms = arms});
        }
		
	}

	public string GetBackpackID(string armorID) {
        // An unknown id throws KeyNotFoundException, and IsArmOn behaves the same way.
        return dict[armorID].backpackId;
	}

    public bool IsArmOn(string armorId) {
        return dict[armorId].arms;
    }
}
