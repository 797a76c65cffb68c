/*
 * Parses the serialized text asset into an XmlDocument for the QuestStorage base, then on init
 * registers itself with the quest system obtained from Locator.
 */
using System.Xml;
using UnityEngine;

/// <summary>A storage of all quests that exist in the game.</summary>
public class GlobalQuestStorage : QuestStorage
{
    [SerializeField]
    private TextAsset m_QuestsXML;

    protected override XmlDocument GetXML()
    {
        XmlDocument questsDocument = new XmlDocument();
        questsDocument.InnerXml = m_QuestsXML.text;
        return questsDocument;
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        ((IQuestSystemConfig)Locator.QuestSystem).AddQuestStorage(this);
    }
}
