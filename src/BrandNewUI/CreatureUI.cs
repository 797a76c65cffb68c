/*
 * Shows a creature's on-screen widgets: a health bar, a domesticate button that exists only while
 * the creature can be domesticated, a lock-on icon while the player's target lock is on this
 * creature, and fading text notifications raised by the creature. SetCreature subscribes to the
 * creature's events. OnInit, OnUpdate and OnUninit are hooks of the base behaviour: OnInit
 * subscribes to the player's target lock, and OnUninit removes both sets of handlers. While the
 * lock-on icon exists, OnUpdate pushes the creature's health to the bar every frame. Notifications
 * use an oldest-first list, timed fades and a three-entry limit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
    public class CreatureUI : PlayerUIBehaviour
    {
        [SerializeField] private float m_NotificationDuration = 5f;
        [SerializeField] private float m_AnimationSpeed = 1f;

        [SerializeField] private RectTransform m_BarsRoot;
        [SerializeField] private RectTransform m_DomesticateButtonRoot;
        [SerializeField] private RectTransform m_LockOnRoot;

        [SerializeField] private StatBarController m_BarPrefab;
        [SerializeField] private DomesticateButton m_DomesticateButtonPrefab;
        [SerializeField] private LockOnIcon m_LockOnPrefab;

        [SerializeField] private RectTransform m_NotificationsRoot;
        [SerializeField] private Notification m_NotificationPrefab;

        private Creature m_Creature;
        private DomesticateButton m_DomesticateButton;
        private LockOnIcon m_LockOnIcon;
        /// <summary>
        /// Oldest first: OnUpdate destroys expired entries starting at index 0.
        /// </summary>
        private List<Notification> m_Notifications = new List<Notification>();

        /// <summary>
        /// Creates the health bar on first use and again after the bar destroys itself, which
        /// Unity's null comparison then reports as null. Each access moves the bar last among its
        /// siblings. Logs and returns null when no prefab is assigned.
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
                    m_HealthBar = Instantiate(m_BarPrefab, m_BarsRoot);
                    m_HealthBar.Init(StatBarType.HealthBar);
                }

                m_HealthBar.Rect.SetAsLastSibling();

                return m_HealthBar;
            }
        }

        private StatBarController m_HealthBar;

        public void SetCreature(Creature creature)
        {
            m_Creature = creature;

            m_Creature.HealthChanged += OnHealthChanged;
            
            m_Creature.CanBeDomesticatedChanged += OnCanBeDomesticatedChanged;
            // Applies the current state right away, so the button matches the creature before any
            // change is raised.
            OnCanBeDomesticatedChanged(m_Creature.CanBeDomesticated);
                
            m_Creature.NotificationCalled += OnNotificationCalled;
        }

        /// <summary>
        /// True always builds a fresh button after destroying any earlier one, so repeated true
        /// values leave a single button. False only destroys. The field keeps the destroyed
        /// reference, which Unity's null comparison treats as null.
        /// </summary>
        private void OnCanBeDomesticatedChanged(bool can)
        {
            if (can)
            {
                if (m_DomesticateButton != null)
                {
                    Destroy(m_DomesticateButton.gameObject);
                }

                m_DomesticateButton = Instantiate(m_DomesticateButtonPrefab, m_DomesticateButtonRoot);
                // Passes on the Player, MappingController, Locator and PlayerUIRoot held by the
                // base behaviour.
                m_DomesticateButton.Init(Player, MappingController, Locator, PlayerUIRoot);
                m_DomesticateButton.SetCreature(m_Creature);
            }
            else
            {
                if (m_DomesticateButton != null)
                {
                    Destroy(m_DomesticateButton.gameObject);
                }
            }
        }

        private void OnHealthChanged(float progress)
        {
            HealthBar.SetProgress(progress);
        }
       
        private void OnLocked(IObjectModel actor)
        {   
            // The player's lock events fire for any target, so only events about this creature are
            // handled.
            if (actor == null || !actor.Equals(m_Creature))
                return;

            if (m_LockOnIcon != null)
            {
                Destroy(m_LockOnIcon.gameObject);
            }

            // A second lock on the same creature replaces the icon instead of adding another.
            m_LockOnIcon = Instantiate(m_LockOnPrefab, m_LockOnRoot);
        }

        private void OnUnlocked(IObjectModel actor)
        {
            if (actor == null || !actor.Equals(m_Creature))
                return;

            if (m_LockOnIcon != null)
            {
                Destroy(m_LockOnIcon.gameObject);
            }

            m_LockOnIcon = null;
        }

        protected override void OnInit()
        {
            var selectableRoot = m_DomesticateButtonRoot.GetComponent<CustomSelectableRoot>();
            if (selectableRoot != null)
            {
                selectableRoot.Init(MappingController);
            }

            if (Player.TargetLockController != null)
            {
                Player.TargetLockController.OnLocked += OnLocked;
                Player.TargetLockController.OnUnlocked += OnUnlocked;
            }
        }

        protected override void OnUpdate()
        {
            // SetProgress resets the bar's fade and destroy timers, so while locked on the bar
            // stays fully visible. After unlocking it fades out over 2.5 seconds and is destroyed
            // after 5, unless health changes again.
            if (m_LockOnIcon != null && m_Creature != null)
            {
                OnHealthChanged(m_Creature.healthPercent);
            }

            while (m_Notifications.FirstOrDefault() != null && m_Notifications.First().TimeLeft < 0)
            {
                Destroy(m_Notifications.First().gameObject);
                m_Notifications.RemoveAt(0);
            }

            foreach (var notification in m_Notifications)
            {
                notification.TimeLeft -= Time.deltaTime;
                // Fade-in and fade-out each take 1 / m_AnimationSpeed seconds. With speed 2, a
                // notification is fully shown after 0.5 seconds and starts fading when 0.5 seconds
                // remain.
                var isTimeToHide = notification.TimeLeft < 1f / m_AnimationSpeed;
                if (notification.Alpha < 1f || isTimeToHide)
                {
                    var sign = (isTimeToHide ? -1 : +1);
                    notification.Alpha = Mathf.Clamp01(notification.Alpha + sign * Time.deltaTime * m_AnimationSpeed);
                }
            }
        }

        /// <summary>
        /// Uses m_Creature without a check, so SetCreature must have been called before uninit.
        /// </summary>
        protected override void OnUninit()
        {
            m_Creature.HealthChanged -= OnHealthChanged;
            m_Creature.CanBeDomesticatedChanged -= OnCanBeDomesticatedChanged;
            m_Creature.NotificationCalled -= OnNotificationCalled;
            if (Player.TargetLockController != null)
            {
                Player.TargetLockController.OnLocked -= OnLocked;
                Player.TargetLockController.OnUnlocked -= OnUnlocked;
            }
        }

        private void ShowSimpleTextNotification(string text, Color color = default(Color))
        {
            var lastNotification = m_Notifications.LastOrDefault();

            // A repeat of the newest message restarts its timer instead of adding a copy.
            if (lastNotification != null && lastNotification.Text == text)
            {
                lastNotification.TimeLeft = m_NotificationDuration;
                return;
            }

            var notification = Instantiate(m_NotificationPrefab, Vector3.zero, Quaternion.identity, m_NotificationsRoot);
            notification.SetMainText(text, color);
            notification.Alpha = 0f;
            notification.TimeLeft = m_NotificationDuration;
            m_Notifications.Add(notification);

            // Only the three newest stay. Older ones get -1 and are removed without fading on the
            // next OnUpdate.
            for (var i = 0; i < m_Notifications.Count - 3; i++)
            {
                m_Notifications[i].TimeLeft = -1;
            }
        }

        private void OnNotificationCalled(string text)
        {
            ShowSimpleTextNotification(text);
        }
    }
}
