/*
 * Spawns a random reward for a handed-in item. It looks up the item's tier, shifts that tier by a
 * weighted random modifier, then picks a random reward id from the resulting tier. Both lookup
 * tables are built from an XML asset in OnInit, so GiveItem depends on OnInit having run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NetObjects;
using Transport;
using UnityEngine;

public class FetchQuestItemGiver : NetBehaviourWithoutData
{
    /// <summary>
    /// One weighted outcome of the tier roll: Score is its weight, and Modifier is the tier shift
    /// applied when it is chosen.
    /// </summary>
    [System.Serializable]
    public class TierModifier
    {
        public int Modifier;

        public int Score;
    }

    [Header("Reward Data")]
    [SerializeField]
    private TextAsset m_RewardsXML;

    [SerializeField]
    private TierModifier[] m_TierModifiers;

    private Dictionary<int, string[]> m_RewardsByTier;

    private Dictionary<string, int> m_TierByItem;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.InnerXml = m_RewardsXML.text;
        XmlNode lastChild = xmlDocument.LastChild;
        // The first child of the document's last node lists rewards, grouped by their integer tier
        // attribute into arrays of ids. Its last child holds groups whose elements map an item id
        // to a tier. A repeated id there makes ToDictionary throw.
        m_RewardsByTier = (from x in lastChild.FirstChild.OfType<XmlElement>()
                           group x by x.GetAttrValue("tier", int.Parse)).ToDictionary((IGrouping<int, XmlElement> k) => k.Key, (IGrouping<int, XmlElement> v) => (from x in v
                                                                                                                                                                       select x.GetAttrValue("id")).ToArray());
        m_TierByItem = lastChild.LastChild.OfType<XmlElement>().SelectMany((XmlElement x) => x.OfType<XmlElement>()).ToDictionary((XmlElement k) => k.GetAttrValue("id"), (XmlElement v) => v.GetAttrValue("tier", int.Parse));
    }

    private static string ParseID(XmlElement n)
    {
        return n.GetAttrValue("id");
    }

    public void GiveItem(string inItemId)
    {
        // An item id that is absent from the XML throws KeyNotFoundException.
        int tier = m_TierByItem[inItemId];
        // This is a weighted pick. With scores 50, 30 and 20 the roll falls in 0–99. A roll of 65
        // skips the first entry, leaving 65 - 50 = 15, and lands on the second because 30 > 15.
        int roll = Random.Range(0, m_TierModifiers.Aggregate(0, (int acc, TierModifier x) => acc + x.Score));
        foreach (TierModifier tierModifier in m_TierModifiers)
        {
            if (tierModifier.Score > roll)
            {
                // The shifted tier is clamped between the smallest and largest tier keys read from
                // the XML.
                tier = Mathf.Clamp(tier + tierModifier.Modifier, m_RewardsByTier.Keys.Min(), m_RewardsByTier.Keys.Max());
                break;
            }
            roll -= tierModifier.Score;
        }
        string[] array = m_RewardsByTier[tier];
        string inID = array[Random.Range(0, array.Length)];
        // The item is thrown from half a unit above the giver, with a small random push sideways
        // and forward.
        ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item(inID, 1), base.transform.position + Vector3.up * 0.5f, Quaternion.identity, UID, false, new Vector3(Random.Range(-0.25f, 0.25f), 0f, Random.Range(0.25f, 0.35f)));
    }
}
