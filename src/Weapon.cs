/*
 * Holds weapon definitions parsed from the Data/Weapons XML resource in a static dictionary keyed
 * by id. The infos property loads that dictionary on first use, Info and Has read it, and Unload
 * drops it so the next lookup parses the file again. Each definition starts from the private
 * constructor's defaults and is then overwritten attribute by attribute. A shared hand entry, not
 * stored in the dictionary, stands for fighting without a weapon.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
public class Weapon
{
    public const float c_DefaultThrowDamageMultipler = 2f;
    public const float c_DefaultDurabilityCost = 1f;

#region Parsing
    public string id;
    public float min;
    public float max;
    public float tmin;
    public float tmax;
    public float hitDbCost;
    public float throwDbCost;
    public float throwDbFailCost;
    public WeaponSound sound;
    public WeaponPlace place;
    public WeaponHit hit;
    public bool isSplash;
    public bool isRange;
    public string[] ammos;
#endregion

    /// <summary>
    /// Both animation values are the enum's underlying integer turned into a float.
    /// </summary>
    public float hitAnimation { get { return (int)hit; } }
    public float runAnimation { get { return (int)run; } }
    public WeaponRun run = WeaponRun.Weapon;

    /// <summary>
    /// It is not in the dictionary, so Info and Has never find it.
    /// </summary>
    public static Weapon hand = new Weapon() { run = WeaponRun.Default };

    public string[] attackSounds = { "Attack" };

    public string hitVisual = "Punch";
    public string critVisual = "Crit";
    public string hitSound = "Hit";
    public string critSound = "Crit";

    /// <summary>
    /// Durability costs default to 1, and tmin and tmax stay 0 unless min, max or their own
    /// attributes set them.
    /// </summary>
    private Weapon()
    {
        hitDbCost = c_DefaultDurabilityCost;
        throwDbCost = c_DefaultDurabilityCost;
        throwDbFailCost = c_DefaultDurabilityCost;
    }

    /// <summary>
    /// Null until the first load and again after Unload.
    /// </summary>
    private static Dictionary<string, Weapon> _infos;
    static string path = "Data/Weapons";

    /// <summary>
    /// Logs and returns null for an unknown id, so callers get null rather than an exception, and
    /// Has can test first.
    /// </summary>
    public static Weapon Info(string weaponId)
    {
        if (!infos.ContainsKey(weaponId))
        {
            Debug.LogError("Weapon not found: " + weaponId);
            return null;
        }

        return infos[weaponId];
    }
    /// <summary>
    /// This also triggers a load if no dictionary is cached.
    /// </summary>
    public static bool Has(string weaponId)
    {
        return infos.ContainsKey(weaponId);
    }

    static Dictionary<string, Weapon> infos
    {
        // Loads lazily on first access, and again on the next access after Unload.
        get { return _infos ?? Load(); }
    }

    public static void Unload()
    {
        if (_infos != null)
        {
            _infos.Clear();
            _infos = null;
        }
    }

    /// <summary>
    /// Replaces any cached dictionary, and throws on an unknown enum name, a bad number or bool, or
    /// a missing resource.
    /// </summary>
    public static Dictionary<string, Weapon> Load()
    {
        _infos = new Dictionary<string, Weapon>();

        var doc = new XmlDocument();
        doc.InnerXml = Resources.Load<TextAsset>(path).text;

        foreach (XmlNode node in doc.GetElementsByTagName("Weapon"))
        {
            Weapon info = new Weapon();
            // Attributes apply in document order, so tmin or tmax must come after min or max to
            // override them: min="5" tmin="8" yields tmin 8, but tmin="8" min="5" yields 10.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "id":
                        info.id = attribute.Value;
                        break;
                    case "min":
                        info.min = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        info.tmin = info.min * c_DefaultThrowDamageMultipler; //autoset, can be overridden
                        break;
                    case "max":
                        info.max = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        info.tmax = info.max * c_DefaultThrowDamageMultipler; //autoset, can be overridden
                        break;
                    case "place":
                        // Enum.Parse here is case-sensitive and throws on a name the enum lacks.
                        info.place = (WeaponPlace)System.Enum.Parse(typeof(WeaponPlace), attribute.Value);
                        break;
                    case "hit":
                        info.hit = (WeaponHit)System.Enum.Parse(typeof(WeaponHit), attribute.Value);
                        break;
                    case "run":
                        info.run = (WeaponRun)System.Enum.Parse(typeof(WeaponRun), attribute.Value);
                        break;
                    case "sound":
                        info.sound = (WeaponSound)System.Enum.Parse(typeof(WeaponSound), attribute.Value);
                        break;
                    case "splash":
                        info.isSplash = bool.Parse(attribute.Value);
                        break;
                    case "range":
                        info.isRange = bool.Parse(attribute.Value);
                        break;
                    case "ammos":
                        // Ammo ids keep any spaces around the commas, unlike attack sounds, which
                        // are trimmed.
                        info.ammos = attribute.Value.Split(',');
                        break;
                    case "tmin":
                        info.tmin = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "tmax":
                        info.tmax = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "hitDbCost":
                        info.hitDbCost = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "throwDbCost":
                        info.throwDbCost = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "throwDbFailCost":
                        info.throwDbFailCost = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;
                    case "attackSound":
                        info.attackSounds = attribute.Value.Split(',').Select(x => x.Trim()).ToArray();
                        break;
                    case "hitVisual":
                        info.hitVisual = attribute.Value;
                        break;
                    case "critVisual":
                        info.critVisual = attribute.Value;
                        break;
                    case "hitSound":
                        info.hitSound = attribute.Value;
                        break;
                    case "critSound":
                        info.critSound = attribute.Value;
                        break;
                    // Other attributes are ignored.
                    default:
                        break;
                }
            }

            // A repeated id throws, and so does an element with no id attribute, since the key
            // would be null.
            _infos.Add(info.id, info);
        }

        // Resets hand on each load, even if its run was changed elsewhere.
        Weapon.hand.run = WeaponRun.Default;
        return _infos;
    }

}
