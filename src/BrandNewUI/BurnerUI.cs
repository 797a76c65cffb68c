/*
 * Shows a burner's state on screen: a campfire stat bar fed by the burner's health events, an icon
 * for the item being roasted, and short text notifications when the burner's use command reports
 * no wood or too much distance. Init subscribes to these events and OnDestroy removes the same
 * handlers, so Init must receive the burner before any event can arrive. Notifications are kept
 * oldest first. Update ages and fades them and destroys expired ones from the front.
 * ShowSimpleTextNotification appends new ones and limits how many stay alive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class BurnerUI : MonoBehaviour
    {
        [SerializeField] private float m_NotificationDuration = 5f;
        [SerializeField] private float m_AnimationSpeed = 1f;

        [SerializeField] private Image m_RoastIcon;

        [SerializeField] private RectTransform m_BarRoot;
        [SerializeField] private RectTransform m_NotificationsRoot;

        [SerializeField] private StatBarController m_BarPrefab;
        [SerializeField] private RectTransform m_HintsRoot;
        [SerializeField] private Notification m_NotificationPrefab;

        /// <summary>
        /// Oldest first: new entries are appended and expired ones are removed from index 0.
        /// </summary>
        private List<Notification> m_Notifications = new List<Notification>();

        public RectTransform HintsRoot { get { return m_HintsRoot; } }
        private Burner m_Burner;
        
        /// <summary>
        /// Creates the bar from the prefab on first use. It creates it again after the bar has
        /// destroyed itself, because a destroyed Unity object compares equal to null. Every access
        /// also moves the bar to the end of its parent's children so it draws on top. Logs and
        /// returns null when no prefab is assigned.
        /// </summary>
        private StatBarController HealthBar
        {
            get
            {
                if (m_BarPrefab == null)
                {
                    Debug.LogError("BarPrefab is Null");
                    return null;
                }

                if (m_HealthBar == null)
                {
                    m_HealthBar = Instantiate(m_BarPrefab, m_BarRoot);
                    m_HealthBar.Init(StatBarType.CampfireBar);
                }

                m_HealthBar.Rect.SetAsLastSibling();

                return m_HealthBar;
            }
        }

        private StatBarController m_HealthBar;

        public void Init(Burner burner)
        {
            m_Burner = burner;
            m_Burner.HealthChanged += OnHealthChanged;
            m_Burner.RoastingItemChanged += OnRoastingItemChanged;

            var burnerCmd = m_Burner.GetComponent<BurnerUsableCmd>();
            if (burnerCmd == null)
            {
                Debug.LogWarning("No BurnerUsableCmd component on " + burner.gameObject.name, burner);
            }    
            else
            {
                burnerCmd.OutOffWood += OnOutOffWood;
                burnerCmd.TooFar += OnTooFar;
            }
        }

        private void Update()
        {
            // Removes the leading expired notifications. Entries forced to -1 by
            // ShowSimpleTextNotification disappear here without fading out.
            while (m_Notifications.FirstOrDefault() != null && m_Notifications.First().TimeLeft < 0)
            {
                Destroy(m_Notifications.First().gameObject);
                m_Notifications.RemoveAt(0);
            }

            foreach (var notification in m_Notifications)
            {
                notification.TimeLeft -= Time.deltaTime;
                // With m_AnimationSpeed 1 and a 5 second duration, alpha climbs from 0 to 1 in the
                // first second, holds, then falls during the last second, reaching about 0 as
                // TimeLeft passes 0.
                var isTimeToHide = notification.TimeLeft < 1f / m_AnimationSpeed;
                if (notification.Alpha < 1f || isTimeToHide)
                {
                    var sign = (isTimeToHide ? -1 : +1);
                    notification.Alpha = Mathf.Clamp01(notification.Alpha + sign * Time.deltaTime * m_AnimationSpeed);
                }
            }
        }

        private void OnDestroy()
        {
            // Init was never called, so there are no handlers to remove.
            if (m_Burner == null)
                return;

            m_Burner.HealthChanged -= OnHealthChanged;
            m_Burner.RoastingItemChanged -= OnRoastingItemChanged;

            var burnerCmd = m_Burner.GetComponent<BurnerUsableCmd>();
            if (burnerCmd == null)
            {
                Debug.LogWarning("No BurnerUsableCmd component on " + m_Burner.gameObject.name, m_Burner);
            }
            else
            {
                burnerCmd.OutOffWood -= OnOutOffWood;
                burnerCmd.TooFar -= OnTooFar;
            }
        }

        private void OnHealthChanged(float progress)
        {
            HealthBar.SetProgress(progress);
        }

        private void OnRoastingItemChanged(Item item)
        {
            // A null item means nothing is roasting, so the icon is hidden.
            if (item != null)
            {
                m_RoastIcon.gameObject.SetActive(true);
                m_RoastIcon.sprite = Item.Icon(item.id);
            }
            else
            {
                m_RoastIcon.gameObject.SetActive(false);
            }
        }

        private void OnOutOffWood()
        {
            ShowSimpleTextNotification(StringExtention.T("Bonfire:WoodFail"));
        }

        private void OnTooFar()
        {
            ShowSimpleTextNotification(StringExtention.T("Bonfire:DistanceFail"));
        }
        
        private void ShowSimpleTextNotification(string text)
        {
            var lastNotification = m_Notifications.LastOrDefault();

            // Repeating the newest message restarts its timer instead of stacking a copy. If that
            // message was fading out, Update fades it back in because TimeLeft is again above the
            // hide threshold.
            if (lastNotification != null && lastNotification.Text == text)
            {
                lastNotification.TimeLeft = m_NotificationDuration;
                return;
            }

            var notification = Instantiate(m_NotificationPrefab, Vector3.zero, Quaternion.identity, m_NotificationsRoot);
            notification.SetMainText(text, default(Color));
            notification.Alpha = 0f;
            notification.TimeLeft = m_NotificationDuration;
            m_Notifications.Add(notification);

            // Marks all but the three newest notifications as expired. With five in the list,
            // indices 0 and 1 get -1 and are removed on the next Update.
            for (var i = 0; i < m_Notifications.Count - 3; i++)
            {
                m_Notifications[i].TimeLeft = -1;
            }
        }
    }
}
