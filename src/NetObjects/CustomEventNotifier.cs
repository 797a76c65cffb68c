/*
 * Publishes a custom quest event carrying the serialized string when performed; an empty or null
 * string means nothing is sent.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NetObjects
{
    public class CustomEventNotifier : UsableBehaviour
    {
        [SerializeField] 
        private string m_CustomEventValue;

        public override void Perform(KeyValueStorage.UID sender)
        {
            if (!string.IsNullOrEmpty(m_CustomEventValue))
            {
                Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(m_CustomEventValue));
            }
        }
    }
}
