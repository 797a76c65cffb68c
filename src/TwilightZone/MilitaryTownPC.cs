/*
 * Computer that hands out a key card. Performing it while Active adds the KeyCardVapor3B quest
 * item and moves it to NonActive. The Active visual shows the item window with its text and
 * picture.
 */
using BrandNewUI;
using UnityEngine;

namespace TwilightZone
{
    public class MilitaryTownPC : Terminal
    {
        [SerializeField] [Header("this terminal")]
        private Sprite itemPic;

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            
            QuestSystem.GetInstance().AddQuestItem(new Item("KeyCardVapor3B", 1));

            // No AuthPerform follows this state change.
            AuthSetState(TerminalState.NonActive);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            TextQuestItemWindow("Dialog:M3MilitaryTown:PC1_text",itemPic);
        }
    }
}
