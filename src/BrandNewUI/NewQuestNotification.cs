/*
 * Shows a banner each time a quest becomes active after the Tutorial quest is completed, naming
 * the player whose UID came with the change; an unknown sender is logged and skipped.
 * Notifications wait in a queue. OnUpdate shows the head one, counts down its lifetime and
 * dequeues it, and once the queue is empty it hides the banner and unregisters the input mappings.
 * While the banner is up, a short Journal press opens the journal, and a Journal hold or a
 * ChangeZoom press tracks the head quest and drops it. RefreshContent rebuilds the text when the
 * head changes or the input device switches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class NewQuestNotification : PlayerUIBehaviour
    {
        /// <summary>
        /// State for one banner. IsEnabled records whether its text was already built, and a
        /// HoldStartTime of zero means Journal is not being held.
        /// </summary>
        private class Notification
        {
            public string QuestID;
            public string QuestName;
            public bool IsSideQuest;
            public string PlayerName;
            public float TimeLeft;
            public bool IsEnabled;
            public float HoldStartTime;
        }

        [SerializeField] private GameObject m_ContentRoot;
        [SerializeField] private Image m_Icon;
        [SerializeField] private Image m_Highlight;
        [SerializeField] private RectTransform m_TextRoot;
        [SerializeField] private Text m_TextPrefab;
        [SerializeField] private RectTransform m_KeyboardKey;
        [SerializeField] private RectTransform m_GamepadKey;

        [SerializeField] private float m_Lifetime = 5f;
        [SerializeField] private float m_HoldDuration = 0.6f;

        [SerializeField] private Color m_SideQuestColor;
        [SerializeField] private Color m_MainQuestColor;

        /// <summary>
        /// The head of the queue is the notification on screen; both TrackQuest and OnUpdate
        /// dequeue it.
        /// </summary>
        private Queue<Notification> m_NotificationQueue = new Queue<Notification>();
        private QuestSystem m_QuestSystem;

        private MappingSet m_Mappings;

        private void QuestStateChangeHandler(string questId, CompletionState state, KeyValueStorage.UID sender)
        {
            if (state == CompletionState.Active && Player.QuestSystem.IsQuestCompleted("Tutorial"))
            {
                var startedPlayer = Locator.ObjectCreator.DirectorReplica.GetByUID(sender);
                if (startedPlayer == null)
                {
                    Debug.Log("[NEWQUESTNOTIFICATION] Notification for" + questId + " was not shown because sender is not valid");
                    return;
                }

                var nickname = startedPlayer.PlayerId.ToNickname();
                // Long nicknames are cut to 12 characters plus "...", so a 20-character name
                // becomes 15 characters.
                if (nickname.Length > 15)
                    nickname = nickname.Substring(0, 12) + "...";
                m_NotificationQueue.Enqueue(new Notification
                {
                    QuestID = questId,
                    QuestName = string.Format("Quest:{0}_title", questId).T(),
                    IsSideQuest = m_QuestSystem.GetQuestById(questId).IsSideQuest,
                    PlayerName = nickname,
                    TimeLeft = m_Lifetime,
                    IsEnabled = false,
                    HoldStartTime = 0
                });

                // Activating the root is what lets OnUpdate run the queue; the null-conditional
                // call tolerates a missing MappingController here.
                m_ContentRoot.SetActive(true);
                MappingController?.RegisterMapping(m_Mappings);
            }
        }

        private void HandleJournalKey(InputKeyActionType type)
        {
            if (m_NotificationQueue.Count == 0) return;
            if (type == InputKeyActionType.Down)
            {
                // The press time marks a hold in progress. OnUpdate turns a hold over 0.6 seconds
                // into tracking, which dequeues this notification, so the later release finds a
                // zero time on the next one, or an empty queue, and does not open the journal.
                m_NotificationQueue.Peek().HoldStartTime = Time.unscaledTime;
            }

            if (type == InputKeyActionType.Up && m_NotificationQueue.Peek().HoldStartTime != 0)
            {
                m_NotificationQueue.Peek().HoldStartTime = 0;
                Player.Windows.OpenOrQueueWindow(WindowType.Journal);
            }
        }

        private void OnAnyWindowClosed()
        {
            if (m_ContentRoot.activeInHierarchy)
            {
                MappingController.UnregisterMapping(m_Mappings);
                MappingController.RegisterMapping(m_Mappings);
            }
        }

        private void TrackQuest()
        {
            // Dequeuing means tracking also dismisses the banner for that quest; the next queued
            // one is built on the following update.
            Player.QuestSystem.Track(m_NotificationQueue.Dequeue().QuestID);
        }

        private void RefreshContent()
        {
            if (m_NotificationQueue.Count == 0) return;

            var notification = m_NotificationQueue.Peek();

            m_Icon.color = notification.IsSideQuest ? m_SideQuestColor : m_MainQuestColor;
            m_Highlight.color = notification.IsSideQuest ? m_SideQuestColor : Color.white;

            // Removes the generated pieces from both text rows before rebuilding, keeping the row
            // objects under m_TextRoot themselves.
            foreach (Transform b in m_TextRoot)
                foreach (Transform i in b)
                    Destroy(i.gameObject);

            // Expects the template to hold at least two lines with the [somebutton] marker in the
            // second. The first line fills row 0; the second is laid out in row 1 as the text
            // before the marker, the Journal key hint, then the text after it.
            var strings = "Interface:NewQuestNotification"
                .T()
                .Replace("[username]", notification.PlayerName)
                .Replace("[quest]", notification.QuestName)
                .Split('\n');

            var text = Instantiate(m_TextPrefab, m_TextRoot.GetChild(0));

            text.text = strings[0];

            var substrings = Regex.Split(strings[1], @"\[somebutton\]");

            if (substrings[0] != "")
            {
                text = Instantiate(m_TextPrefab, m_TextRoot.GetChild(1));
                text.text = substrings[0].TrimStart();
            }

            {
                // The key widget matches the current device, and its Text, if it has one, shows
                // the hint for the Journal action.
                var pref = MappingController.CurrentInputDevice == InputDeviceType.Keyboard ? m_KeyboardKey : m_GamepadKey;

                var t = Instantiate(pref, m_TextRoot.GetChild(1)).GetComponent<Text>();
                if (t != null)
                    t.text = MappingController.GetHintText(InputAction.Journal);
            }


            if (substrings[1] != "")
            {
                text = Instantiate(m_TextPrefab, m_TextRoot.GetChild(1));
                text.text = substrings[1];
            }

        }

        private void Awake()
        {
            m_ContentRoot.gameObject.SetActive(false);
        }

        #region PlayerUIBehaviour

        protected override void OnInit()
        {
            m_QuestSystem = Locator.QuestSystem;
            m_QuestSystem.OnQuestStateChange += QuestStateChangeHandler;
            PlayerUIRoot.WindowsRoot.AnyWindowClosed += OnAnyWindowClosed;
            MappingController.CurrentInputDeviceChanged += RefreshContent;
            m_Mappings = new MappingSet("NewQuestNotification", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                {InputAction.Journal, HandleJournalKey},
                {InputAction.ChangeZoom, t => { if (t == InputKeyActionType.Down) TrackQuest(); }}
            });
        }

        protected override void OnUninit()
        {
            m_QuestSystem.OnQuestStateChange -= QuestStateChangeHandler;
            PlayerUIRoot.WindowsRoot.AnyWindowClosed -= OnAnyWindowClosed;
            MappingController.CurrentInputDeviceChanged -= RefreshContent;
            m_NotificationQueue.Clear();
        }

        protected override void OnUpdate()
        {
            if (!m_ContentRoot.activeSelf) return;
            if (m_NotificationQueue.Count <= 0)
            {
                m_ContentRoot.SetActive(false);
                MappingController?.UnregisterMapping(m_Mappings);
                return;
            }


            var notification = m_NotificationQueue.Peek();

            if (notification.TimeLeft > 0)
            {
                if (!notification.IsEnabled)
                {
                    RefreshContent();
                    notification.IsEnabled = true;
                }

                notification.TimeLeft -= Time.deltaTime;

                // The hold threshold here is 0.6 seconds of unscaled time, while TimeLeft drains
                // by scaled delta time.
                if (notification.HoldStartTime != 0 && Time.unscaledTime - notification.HoldStartTime > 0.6f)
                {
                    TrackQuest();
                }
            }
            else
            {
                // After the lifetime runs out, the next update either builds the following
                // notification or hides the root.
                m_NotificationQueue.Dequeue();
            }

        }

        #endregion
    }
}
