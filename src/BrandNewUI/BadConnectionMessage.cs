/*
 * Shows a warning panel when this client's ping exceeds a threshold, and pulses the assigned
 * graphics' alpha while the panel is visible. OnInit creates a periodic updater that re-checks the
 * ping every 0.5 seconds. OnUpdate ticks it, so OnInit must run before the first update.
 */
using Transport;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI {
    public class BadConnectionMessage : PlayerUIBehaviour
    {
        [Range(100, 300)]
        [SerializeField]
        private int m_PingThreshold;
        [SerializeField]
        private GameObject m_Root;
        [SerializeField]
        private Graphic [] m_FlashingGraphics;

        private PeriodicUpdater m_PeriodicUpdater;

        protected override void OnUninit () {
            
        }

        protected override void OnInit () {
            m_PeriodicUpdater = new PeriodicUpdater(new System.Action(() => {
                // Ping values are scaled from seconds to milliseconds. A missing entry yields the
                // default value of 0, which never trips the threshold.
                var rtt = Locator.ObjectCreator.DirectorReplica.Pings.FirstOrDefault(kvp => kvp.Key == Locator.Client.MyId).Value*1000f; //in milliseconds
                // The host never shows the warning.
                m_Root.SetActive(rtt > m_PingThreshold && Locator.Client.MyId != ClientId.HostID);
            }), 0.5f);
        }

        protected override void OnUpdate () {
            m_PeriodicUpdater.Update();

            if (!m_Root.activeSelf) return;

            foreach (var graphic in m_FlashingGraphics)
            {
                var color = graphic.color;
                // Alpha rises from 0 to 1 and falls back over each two seconds.
                color.a = Mathf.PingPong(Time.time, 1f);
                graphic.color = color;
            }
        }
    }
}
