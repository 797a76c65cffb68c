using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    /// <summary>
    /// The workshop's level view with its upgrade and pack-up buttons.
    /// </summary>
    public class WorkshopManageSection : MonoBehaviour
    {
        private const int MaxLevel = 10;

        [SerializeField]
        private OutlineSelectable m_UpgradeButton;

        [SerializeField]
        private Image m_UpgradeButtonFill;

        [SerializeField]
        private OutlineSelectable m_PackupButton;

        [SerializeField]
        private Text m_LevelText;

        /// <summary>
        /// One row per level, in sibling order; rows up to the workshop level are lit.
        /// </summary>
        [SerializeField]
        private Graphic[] m_LevelRows;

        private Player m_Player;
        private IBuilding m_Workshop;

        public CustomSelectable UpgradeButton => m_UpgradeButton;

        public CustomSelectable PackupButton => m_PackupButton;

        public Image UpgradeButtonFill => m_UpgradeButtonFill;

        public Highlighter UpgradeButtonHighlighter => m_UpgradeButton.GetComponent<Highlighter>();

        public Highlighter PackupButtonHighlighter => m_PackupButton.GetComponent<Highlighter>();

        public void Open(Player player, IBuilding workshop)
        {
            m_Player = player;
            m_Workshop = workshop;
            UpdateBuildingLevelView();
        }

        /// <summary>
        /// Only the owner may upgrade or pack up the workshop, and not past the last level.
        /// </summary>
        public void UpdateBuildingLevelView()
        {
            if (m_Workshop == null)
                return;

            m_LevelText.text = m_Workshop.Level.ToString();
            foreach (Graphic row in m_LevelRows)
            {
                Color color = row.color;
                color.a = row.transform.GetSiblingIndex() + 1 <= m_Workshop.Level ? 1f : 0.15f;
                row.color = color;
            }

            bool owner = m_Workshop.OwnerUID == m_Player.UID;
            m_UpgradeButton.Interactable = owner && m_Workshop.Level < MaxLevel;
            m_PackupButton.Interactable = owner;
        }
    }
}
