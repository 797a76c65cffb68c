/*
 * Hooks the Sprint skill's selectable into the tutorial: selecting or submitting it completes
 * ClickOnSprintStep. Selectable is overridden to fetch a SkillSelectable. Awake destroys the
 * component at once when the skill id is not in m_Skills, so it never subscribes. An id that
 * passes Awake but has no switch case is removed at its first selection or submit.
 */
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;

namespace TutorialUI
{
    public class SkillTutorialButton : AbstractTutorialUIButton
    {
        /// <summary>
        /// Ids checked in Awake. An id must be listed here and also have a case in both switches,
        /// or it is removed at its first event.
        /// </summary>
        public readonly List<string> m_Skills = new List<string>
        {
            "Sprint"
        };

        /// <summary>
        /// The as cast gives null when the cached component is not a SkillSelectable.
        /// </summary>
        SkillSelectable SkillSelectable => Selectable as SkillSelectable;

        protected override CustomSelectable Selectable
        {
            get
            {
                if (m_Selectable == null)
                {
                    // Fetches SkillSelectable directly, so the cast above gets that component.
                    m_Selectable = GetComponent<SkillSelectable>();
                }

                return m_Selectable;
            }
        }

        protected override void OnSubmited(CustomSelectable a)
        {
            var id = SkillSelectable.Skill.id;

            switch (id)
            {
                case "Sprint":
                    Tutorial.ClickOnSprintStep.CmdComplete();
                    break;

                default:
                    DeleteUnusedComponent();
                    break;
            }
        }
        
        protected override void OnSelected(CustomSelectable a)
        {
            var id = SkillSelectable.Skill.id;

            switch (id)
            {
                case "Sprint":
                    Tutorial.ClickOnSprintStep.CmdComplete();
                    break;

                default:
                    DeleteUnusedComponent();
                    break;
            }
        }

        protected override void Awake()
        {
            // base.Awake is not called; handlers are attached only after the id passes this check.
            if (!m_Skills.Contains(SkillSelectable.Skill.id))
            {
                Destroy(this);
                return;
            }

            SkillSelectable.Selected += OnSelected;
            SkillSelectable.Submited += OnSubmited;
        }

        protected override void DeleteUnusedComponent()
        {
            SkillSelectable.Selected -= OnSelected;
            SkillSelectable.Submited -= OnSubmited;
            // Base is not called; it would remove the same handlers from the same selectable
            // before destroying.
            Destroy(this);
        }
    }
}
