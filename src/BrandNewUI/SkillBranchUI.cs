/*
 * Shows one skill branch: a header with name, icon, unspent points and progress, plus one
 * SkillSelectable per skill. It turns each child's events into branch-level events that carry this
 * SkillBranch. ShelterTabController calls Init once, UpdateBranch on every view refresh and UnInit
 * on teardown; enumeration yields the created skills in branch order.
 */
namespace BrandNewUI
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Part of <see cref="ShelterTabController"/>.
    /// </summary>
    public class SkillBranchUI : MonoBehaviour, IEnumerable<SkillSelectable>
    {
        /// <summary>
        /// Raised for both cursor-enter and selection of a skill, with the branch attached so
        /// listeners need not look it up.
        /// </summary>
        public event Action<CustomSelectable, SkillBranch> Selected = delegate { };
        public event Action<CustomSelectable, SkillBranch> Submitted = delegate { };
        public event Action<SkillBranchUI> HeaderCursorEntered = delegate { };

        [SerializeField]
        private OutlineSelectable m_HeaderSelectable = null;

        [SerializeField]
        private Text m_BranchName = null;

        [SerializeField]
        private Image m_BranchIcon = null;

        [SerializeField]
        private Text m_PointsText = null;

        [SerializeField]
        private RectTransform m_SkillLayout = null;

        [SerializeField]
        private Slider m_ProgressBar = null;

        [SerializeField]
        private SkillSelectable m_SkillPrefab = null;

        [SerializeField]
        private Image m_HasPointsGradient = null;

        [SerializeField]
        private Color m_HasPointsColor = default(Color);

        private readonly List<SkillSelectable> m_Skills = new List<SkillSelectable>();
        private Player m_Player;

        public SkillBranch Branch { get; private set; }

        /// <summary>
        /// Reparents into the layout without keeping world position, fills the header, then creates
        /// one selectable per skill in branch order. Hover and selection both go to
        /// OnSkillSelected, so they are reported the same way.
        /// </summary>
        public void Init(RectTransform root, SkillBranch branch, Player player)
        {
            transform.SetParent(root, false);

            m_BranchName.text = branch.LocalizedName;
            m_BranchIcon.sprite = branch.icon;
            m_Player = player;
            Branch = branch;
            m_HeaderSelectable.CursorEntered += OnHeaderCursorEntered;

            foreach (var skill in branch)
            {
                var newSkillSelectable = Instantiate(m_SkillPrefab);
                newSkillSelectable.Initialize(m_SkillLayout, skill, player, branch.type);
                if (!player.Tutorial.Finished)
                {
                    TryAddTutorialComponent(newSkillSelectable);
                }

                newSkillSelectable.CursorEntered += OnSkillSelected;
                newSkillSelectable.Selected += OnSkillSelected;
                newSkillSelectable.Submited += OnSkillSubmitted;
                m_Skills.Add(newSkillSelectable);
            }
        }

        /// <summary>
        /// Adds the tutorial button component only to the skill with id "Sprint"; Init calls this
        /// only while the player's tutorial is unfinished.
        /// </summary>
        private void TryAddTutorialComponent(SkillSelectable skillSelectable)
        {
            var skillId = skillSelectable.Skill.id;
            if (skillId == "Sprint")
            {
                skillSelectable.gameObject.AddComponent<TutorialUI.SkillTutorialButton>();
            }
        }

        /// <summary>
        /// Removes the handlers added in Init; the created skill objects and the list are left in
        /// place.
        /// </summary>
        public void UnInit()
        {
            m_HeaderSelectable.CursorEntered -= OnHeaderCursorEntered;
            foreach (var skill in m_Skills)
            {
                skill.Selected -= OnSkillSelected;
                skill.CursorEntered -= OnSkillSelected;
                skill.Submited -= OnSkillSubmitted;
            }
        }

        private void OnSkillSelected(CustomSelectable s)
        {
            Selected.Invoke(s, Branch);
        }

        private void OnSkillSubmitted(CustomSelectable s)
        {
            Submitted.Invoke(s, Branch);
        }

        private void OnHeaderCursorEntered(CustomSelectable a)
        {
            HeaderCursorEntered.Invoke(this);
        }

        /// <summary>
        /// Example: with 0 points the gradient is hidden and the text is white; with 2 points the
        /// gradient shows and the text takes m_HasPointsColor. Every skill then refreshes itself.
        /// </summary>
        public void UpdateBranch()
        {
            var exp = m_Player.Experience.Get(Branch.type);
            ObscuredInt points = exp.Points;

            m_HasPointsGradient.gameObject.SetActive(points > 0);
            m_PointsText.color = points > 0 ? m_HasPointsColor : Color.white;
            m_PointsText.text = points.ToString();

            m_ProgressBar.value = exp.Progress;

            foreach (var skill in m_Skills)
            {
                skill.UpdateSkillSelectable();
            }
        }

        public IEnumerator<SkillSelectable> GetEnumerator()
        {
            return m_Skills.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Skills.GetEnumerator();
        }
    }
}
