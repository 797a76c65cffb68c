/*
 * Shows the state of three teleport parts while the player stands on a tile whose id contains
 * "Laboratory". A PeriodicUpdater, driven from OnUpdate, runs UpdateVisual every 0.5 units of its
 * interval. UpdateVisual shows or hides the content root and, while the root is shown, compares
 * each part's live state from FinalLaboratorySystem with a cached flag and redraws only the parts
 * that changed. Each Set method writes the background sprite, the localized upper-case state text
 * and one shared colour, then updates the cache.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class TeleportState : PlayerUIBehaviour
    {
        [SerializeField]
        private GameObject m_ContentRoot;

        [SerializeField]
        private Image m_CrystalsBack;

        [SerializeField]
        private Image m_ElectronicsBack;

        [SerializeField]
        private Image m_GeneratorsBack;

        [SerializeField]
        [Space]
        private Text m_CrystalsTitle;

        [SerializeField]
        private Text m_ElectronicsTitle;

        [SerializeField]
        private Text m_GeneratorsTitle;

        [SerializeField]
        [Space]
        private Text m_CrystalsState;

        [SerializeField]
        private Text m_ElectronicsState;

        [SerializeField]
        private Text m_GeneratorsState;

        [SerializeField]
        [Space]
        private Sprite m_BlackGrid;

        [SerializeField]
        private Sprite m_RedGrid;

        [SerializeField]
        private Color m_RedColor;

        /// <summary>
        /// These three flags mirror what is currently drawn, not the live state, and are compared
        /// each tick to detect changes.
        /// </summary>
        private bool m_CrystalActive;

        private bool m_ElectronicsActive;

        private bool m_GeneratorsActive;

        private PeriodicUpdater m_VisualUpdater;

        protected override void OnUninit()
        {
        }

        protected override void OnUpdate()
        {
            // m_VisualUpdater is created in OnInit, so this depends on OnInit having run first.
            m_VisualUpdater.Update();
        }

        protected override void OnInit()
        {
            // All three parts start in the inactive look, so the first UpdateVisual redraws only
            // the parts that are actually active.
            SetElectronics(active: false);
            SetCrystalQuality(active: false);
            SetGenerators(active: false);
            m_VisualUpdater = new PeriodicUpdater(UpdateVisual, 0.5f);
        }

        private void UpdateVisual()
        {
            // A substring test, so any tile id containing "Laboratory" shows the panel.
            bool flag = Locator.World.GetTileId(Index.FromCode(Player.Identity.TileCode)).Contains("Laboratory");
            if (flag != m_ContentRoot.activeSelf)
            {
                m_ContentRoot.SetActive(flag);
            }
            // While hidden, the flags are not refreshed; the first tick after the panel reappears
            // brings them into line.
            if (m_ContentRoot.activeSelf)
            {
                if (Locator.FinalLaboratorySystem.IsTeleportPartActive(TeleportPart.Crystal) != m_CrystalActive)
                {
                    // The live value differs from the cache, so the negated cache equals the live
                    // value.
                    SetCrystalQuality(!m_CrystalActive);
                }
                if (Locator.FinalLaboratorySystem.IsTeleportPartActive(TeleportPart.Electronics) != m_ElectronicsActive)
                {
                    SetElectronics(!m_ElectronicsActive);
                }
                if (Locator.FinalLaboratorySystem.IsTeleportPartActive(TeleportPart.Generators) != m_GeneratorsActive)
                {
                    SetGenerators(!m_GeneratorsActive);
                }
            }
        }

        private void SetCrystalQuality(bool active)
        {
            m_CrystalsBack.sprite = (active ? m_BlackGrid : m_RedGrid);
            m_CrystalsState.text = (active ? "Dialog:M3Final:TeleportState_High".T().ToUpper() : "Dialog:M3Final:TeleportState_Low".T().ToUpper());
            // The chained assignment gives the title and the state text the same colour.
            m_CrystalsTitle.color = (m_CrystalsState.color = (active ? Color.white : m_RedColor));
            m_CrystalActive = active;
        }

        private void SetElectronics(bool active)
        {
            m_ElectronicsBack.sprite = (active ? m_BlackGrid : m_RedGrid);
            m_ElectronicsState.text = (active ? "Dialog:M3Final:TeleportState_Enable".T().ToUpper() : "Dialog:M3Final:TeleportState_Missing".T().ToUpper());
            m_ElectronicsTitle.color = (m_ElectronicsState.color = (active ? Color.white : m_RedColor));
            m_ElectronicsActive = active;
        }

        private void SetGenerators(bool active)
        {
            m_GeneratorsBack.sprite = (active ? m_BlackGrid : m_RedGrid);
            m_GeneratorsState.text = (active ? "Dialog:M3Final:TeleportState_Calibrated".T().ToUpper() : "Dialog:M3Final:TeleportState_Uncalibrated".T().ToUpper());
            m_GeneratorsTitle.color = (m_GeneratorsState.color = (active ? Color.white : m_RedColor));
            m_GeneratorsActive = active;
        }
    }
}
