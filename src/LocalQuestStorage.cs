/*
 * Parses its serialized text asset into an XmlDocument for the QuestStorage base. On init it
 * always registers with the QuestSystem on its own GameObject, and registers with the Locator
 * quest system read-only only when it has authority.
 */
using System.Xml;
using UnityEngine;

/// <summary>Quests available on a specific level (domain/estate/etc).</summary>
public class LocalQuestStorage : QuestStorage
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
        // Without authority, the Locator quest system never learns of this storage.
        if (hasAuthority)
        {
            ((IQuestSystemConfig)Locator.QuestSystem).AddQuestStorageReadOnly(this);
        }
        ((IQuestSystemConfig)GetComponent<QuestSystem>()).AddQuestStorage(this);
    }
}
