/*
 * Loads effect definitions from XML text resources into a dictionary keyed by id, and creates
 * Effect instances from them. The constructor loads the base file, then a file whose path adds the
 * game mode's name. A later definition with the same id replaces the earlier one, so mode entries
 * override base entries. Each Effect element's attributes fill an EffectInfo, and each child
 * element becomes one parameter dictionary, which Effect turns into one behaviour.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

public class EffectStorage
{
    Dictionary<string, EffectInfo> m_Infos;
    static string basePath = @"Data/Effects";

    public bool Has(string id)
    {
        return Infos.ContainsKey(id);
    }

    public EffectInfo Get(string id)
    {
        EffectInfo info = null;
        Infos.TryGetValue(id, out info);
        return info;
    }

    Dictionary<string, EffectInfo> Infos
    {
        get { return m_Infos; }
    }

    public EffectStorage(bool modePicked = false, GameMode mode = GameMode.Norm)
    {
        if (m_Infos == null)
        {
            m_Infos = new Dictionary<string, EffectInfo>();
        }
        LoadFile(basePath);
        // The enum's name is appended, so Norm loads Data/EffectsNorm.
        LoadFile(basePath + mode);
    }
    private void LoadFile(string path)
    {
        Debug.Log("Loading effects from " + path);
        // Resources.Load gives null for a missing asset, so reading text from it throws and stops
        // the load.
        string dataAsText = Resources.Load<TextAsset>(path).text;
        XmlDocument xmlDocument = new XmlDocument();
        // Turns off resolution of external resources during parsing.
        xmlDocument.XmlResolver = null;
        xmlDocument.InnerXml = dataAsText;

        foreach (XmlNode item in xmlDocument.GetElementsByTagName("Effect"))
        {
            var effect = new EffectInfo(this);
            foreach (XmlAttribute attribute in item.Attributes)
            {
                // Unknown attributes are ignored; a malformed value throws and aborts the whole
                // file.
                switch (attribute.Name)
                {
                    case "id":
                        effect.id = attribute.Value;
                        break;
                    case "type":
                        effect.type = (EffectType)System.Enum.Parse(typeof(EffectType), attribute.Value);
                        break;
                    case "icon":
                        effect.icon = attribute.Value;
                        break;
                    case "inPopup":
                        effect.inPopup = bool.Parse(attribute.Value);
                        break;
                    case "duration":
                        effect.duration = float.Parse(attribute.Value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "criticalPercent":
                        // Stored as a fraction, so 25 becomes 0.25, matching the scale
                        // Effect.Percent returns.
                        effect.criticalPercent = float.Parse(attribute.Value, System.Globalization.CultureInfo.InvariantCulture) / 100;
                        break;
                    default:
                        break;
                }
            }
            // Every digit is removed, so "Rage2" and "Rage" share the base id "Rage", and digits
            // in the middle go too.
            effect.baseId = Regex.Replace(effect.id, "[0-9]", "");
            // Effects without an icon stay out of the panel.
            effect.inPanel = !string.IsNullOrEmpty(effect.icon);

            foreach (XmlNode child in item.ChildNodes)
            {
                // Text and comment nodes are skipped; only elements become parameter sets.
                if (child.NodeType != XmlNodeType.Element)
                    continue;
                var param = new Dictionary<string, string>();
                foreach (XmlAttribute attribute in child.Attributes)
                {
                    param.Add(attribute.Name, attribute.Value);
                }

                effect.parameters.Add(param);
            }
            // The indexer overwrites, which is how the mode file replaces base definitions.
            m_Infos[effect.id] = effect;
        }
    }

    public Effect CreateEffect(string effectId)
    {
        if (string.IsNullOrEmpty(effectId))
            return null;

        EffectInfo info = Get(effectId);
        if (info == null)
            return null;
        
        try
        {
            // Only this id gets the satiety-based subclass.
            if (effectId == "DomesticateCreature")
            {
                return new DomesticateCreatureEffect(info);
            }
            return new Effect(info);
        }
        catch (Exception e)
        {
            // A parse failure inside a behaviour constructor, such as a malformed chance, is
            // logged and turned into null.
            Debug.LogException(e);
            return null;
        }
    }
}

[Serializable]
public class EffectInfo
{
    public string id;
    public string baseId;
    public EffectType type;
    public string icon;
    public bool inPanel;
    public bool inPopup;
    public float duration;
    public float criticalPercent;
    public List<Dictionary<string, string>> parameters;
    /// <summary>
    /// Back-reference that Effect uses to create follow-up effects when stacking or recreating.
    /// </summary>
    public readonly EffectStorage Storage;

    public EffectInfo(EffectStorage storage)
    {
        Storage = storage;
        parameters = new List<Dictionary<string, string>>();
    }
}
