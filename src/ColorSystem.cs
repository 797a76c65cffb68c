/*
 * Reads named colors from the ColorList XML resource into a dictionary when the instance is
 * constructed. GetColor looks them up by id, and three static properties fetch fixed ids through
 * the singleton instance.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ColorSystem : Singleton<ColorSystem>
{
    private Dictionary<string, Color> colors;
    public static Color OrangeColor
    {
        get
        {
            return Singleton<ColorSystem>.GetInstance().GetColor("orange");
        }
    }

    public static Color RedColor
    {
        get
        {
            return Singleton<ColorSystem>.GetInstance().GetColor("red");
        }
    }

    public static Color WhiteColor
    {
        get
        {
            return Singleton<ColorSystem>.GetInstance().GetColor("white");
        }
    }

    public ColorSystem()
    {
        colors = new Dictionary<string, Color>();
        LoadProperties();
    }

    private void LoadProperties()
    {
        TextAsset load = Resources.Load<TextAsset>("Data/ColorList");
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(load.text);
        // Only element children of the color_list root are read; comments and text nodes are
        // skipped.
        foreach (XmlNode childNode in xmlDocument.SelectSingleNode("color_list").ChildNodes) {
            if (childNode.NodeType != XmlNodeType.Element)
                continue;
            string key = null;
            Color _color = new Color();
            foreach (XmlAttribute attribute in childNode.Attributes) {
                switch (attribute.Name) {
                    case "id":
                        key = attribute.Value;
                        break;
                    case "color_html":
                       // A color_html that fails to parse is logged, but the entry is still added
                       // under its id.
                       if (ColorUtility.TryParseHtmlString(attribute.Value, out _color)) break;
                        Debug.LogError("ColorSystem.Not correct color html");
                        break;
                    default:
                        Debug.LogWarningFormat("ColorSystem.Unknown attribute name:{0}", attribute.Name);
                        break;
                }
            }
            // Add throws on a repeated id, and on a null key when an element has no id attribute.
            colors.Add(key, _color);
        }
    }

    public Color GetColor(string idColor)
    {
        // An id not in the list throws KeyNotFoundException, so the orange, red and white
        // properties need those ids in the resource.
        return colors[idColor];
    }
}
