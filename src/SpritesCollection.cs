/*
 * Loads a sprite table when the singleton is constructed by reading the Data/SpritesCollection XML
 * from Resources. Each element under the root "list" node adds an entry keyed by its id attribute,
 * with the sprite loaded from its path attribute.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class SpritesCollection : Singleton<SpritesCollection>
{
    public Dictionary<string, Sprite> m_Sprites;

    public SpritesCollection()
    {
        Load();
    }

    private void Load()
    {
        m_Sprites = new Dictionary<string, Sprite>();

        TextAsset textAsset = Resources.Load<TextAsset>("Data/SpritesCollection");
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(textAsset.text);
        foreach (XmlNode node in xml.SelectSingleNode("list").ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;
            string id = null;
            Sprite sprite = null;
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "id":
                        id = attribute.Value;
                        break;
                    case "path":
                        sprite = Resources.Load<Sprite>(attribute.Value);
                        break;
                }
            }
            // Dictionary.Add throws on a duplicate or null id, so each element needs its own id
            // attribute.
            m_Sprites.Add(id, sprite);
        }
    }

    public Sprite GetSprite(string id)
    {
        // The indexer throws KeyNotFoundException for an id that was not loaded.
        return m_Sprites[id];
    }
}
