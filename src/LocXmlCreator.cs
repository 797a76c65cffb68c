/*
 * Splits one combined localization XML resource into a separate file per language, run from the
 * component's context menu. Each Text element holds an id child plus one child per language. These
 * are gathered into LocItems, then one Localization document is written per Languages value, each
 * holding Text elements with the id as an attribute.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System;

public class LocXmlCreator : MonoBehaviour
{
    public enum Languages
    {
        Russian,
        English,
        Chinese,
        German,
        French,
        PortBraz,
        Korean,
        Japanese,
        MexSpanish,
        Polish
    }

    public struct LocItem
    {
        public string textId;
        public Dictionary<Languages, string> dic;
    }

    [SerializeField]
    private string pathToFile;
    [SerializeField]
    private string pathToWrite;

    [ContextMenu("Create xmls")]
    private void CreateXml()
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external resources such as DTDs are not fetched while parsing.
        doc.XmlResolver = null;

        TextAsset locTextAsset = Resources.Load<TextAsset>(pathToFile);

        doc.InnerXml = locTextAsset.text;

        List<LocItem> textItems = new List<LocItem>();

        foreach (XmlNode item in doc.GetElementsByTagName("Text"))
        {
            // A Text element without an id child is written with an empty id.
            string id = "";

            Dictionary<Languages, string> dic = new Dictionary<Languages, string>();

            foreach (XmlNode childItem in item.ChildNodes)
            {
                var name = childItem.Name;
                if (name == "id")
                {
                    id = childItem.InnerText;
                }
                else
                {
                    // Every non-id child name must match a Languages name exactly, or Enum.Parse
                    // throws. A repeated language inside one Text makes Add throw.
                    dic.Add((Languages)Enum.Parse(typeof(Languages), childItem.Name), childItem.InnerText);
                }
            }

            LocItem locItem;
            locItem.textId = id;
            locItem.dic = dic;

            textItems.Add(locItem);
        }

        // Relies on Russian and Polish being the first and last enum values.
        for (Languages i = Languages.Russian; i <= Languages.Polish; i++)
        {
            var newDoc = new XmlDocument();
            XmlNode declaration = newDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            newDoc.AppendChild(declaration);
            XmlNode rootNode = newDoc.CreateElement("Localization");
            newDoc.AppendChild(rootNode);

            foreach (var item in textItems)
            {
                XmlNode node = newDoc.CreateElement("Text");
                XmlAttribute attr = newDoc.CreateAttribute("id");
                attr.InnerText = item.textId;
                node.Attributes.Append(attr);

                // Every item needs an entry for every language, or this indexer throws and later
                // languages get no file.
                node.InnerText = item.dic[i];

                rootNode.AppendChild(node);
            }

            // The parts are joined without a separator, so pathToWrite needs its trailing slash,
            // e.g. "Loc/" gives "Loc/localization_German.xml".
            newDoc.Save(pathToWrite + "localization_" + i.ToString() + ".xml");
        }
    }
}
