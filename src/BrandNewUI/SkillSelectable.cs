/*
 * Skill button in a skill tree. Initialize places it under a parent and binds it to a skill,
 * player and experience type. UpdateSkillSelectable then derives its state from the player's data:
 * whether the skill is fully learned, whether it is locked by the shelter level, and which level
 * image to show. The lock and learned flags change icon colour and graphic transparency, and a
 * locked button ignores Submit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class SkillSelectable : OutlineSelectable
    {
        [Serializable]
        private class SkillsLevels {
            /// <summary>
            /// One image per possible current level, from zero up to the skill's level count,
            /// because a fully learned skill indexes its full level count.
            /// </summary>
            public Image[] Levels;
        }

        public Skill Skill { get; private set; }
        public ExperienceType ExperienceType { get; private set; }
        public bool Initialized { get; private set; }

        [SerializeField] private SkillsLevels[] m_Levels;
        private Image m_LastLevel;

        public Image Fill => m_Fill;

        [SerializeField] private Color m_LearnedColor = Color.red;
        [SerializeField] private Image m_Icon;
        [SerializeField] private Image m_Fill;
        private bool m_FullLearned;

        public bool FullLearned {
            get { return m_FullLearned; }
            set {
                m_FullLearned = value;
                if (m_FullLearned) {
                    m_Icon.color = m_LearnedColor;
                } else {
                    m_Icon.color = Color.white;
                }
            }
        }

        [SerializeField] private Image m_LockIcon;
        private Player m_Player;
        private Highlighter m_SkillHighlighter;

        public Highlighter SkillHighlighter =>
            m_SkillHighlighter != null ? m_SkillHighlighter : (m_SkillHighlighter = GetComponent<Highlighter>());


        /// <summary>
        /// False before Initialize. After that, true only while the player has at least one whole
        /// point in this button's experience type.
        /// </summary>
        public bool EnoughPoints
        {
            get
            {
                if (!Initialized) return false;
                return ((int)m_Player.Experience.Get(ExperienceType).Points > 0);
            }
        }

        public bool Locked
        {
            get
            {
                // The lock state is stored as the lock icon's enabled flag, so showing the icon
                // and locking the button always go together.
                return m_LockIcon.enabled;
            }
            set
            {
                m_LockIcon.enabled = value;
                UpdateGraphics();
            }
        }

        /// <summary>
        /// Position in the parent sets the required shelter level: the third child (index 2) needs
        /// shelter level 3.
        /// </summary>
        public int SkillLevelInShelter => transform.GetSiblingIndex() + 1;

        public void Initialize(RectTransform root, Skill skill, Player player, ExperienceType experience)
        {
            transform.SetParent(root, false);

            m_Icon.sprite = skill.icon;
            Skill = skill;
            m_Player = player;
            ExperienceType = experience;
            Initialized = true;
        }

        public void UpdateSkillSelectable()
        {
            PlayerBuildingData shelter = m_Player.Buildings.GetById("Shelter");
            // Throws when the player has no "Shelter" building, because the lock check below needs
            // its level.
            if (shelter == null) throw new NullReferenceException();
            FullLearned = m_Player.Skills.SkillLevel(Skill.id) == Skill.levels;
            Locked = SkillLevelInShelter > shelter.Level;
            
            if (m_LastLevel != null)
            {
                m_LastLevel.gameObject.SetActive(false);
            }
            
            // The row is chosen by how many levels the skill has, and the column by the current
            // level. A 3-level skill at level 1 uses m_Levels[2].Levels[1]. The previously shown
            // image is hidden first, so only one is visible at a time.
            m_LastLevel = m_Levels[Skill.levels - 1].Levels[m_Player.Skills.SkillLevel(Skill)];
            m_LastLevel.gameObject.SetActive(true);
        }

        protected override void UpdateGraphics(bool onEnable = false)
        {
            if (!Initialized) return;
            foreach (var graphic in Graphics)
            {
                Color color = graphic.color;
                // && binds tighter than ||, so a fully learned skill is always opaque. Otherwise
                // full opacity needs the button to be interactable, unlocked and funded; anything
                // else is drawn at 0.2 alpha.
                color.a = Interactable && !Locked && EnoughPoints || FullLearned ? 1 : 0.2f;
                graphic.color = color;
            }
            
        }

        public override void Submit()
        {
            if (Locked) return;

            base.Submit();
        }
    }
}
