/*
 * Drives a description panel that reuses one set of widgets for several modes: a skill, a skill
 * branch header, the shelter upgrade, sleeping before and during sleep, and packing up. Each
 * Refresh call records the player, skill, branch and mode, resets all optional sections to a
 * baseline, and then fills and reveals the widgets that mode needs. Requirement lists are rebuilt
 * as icon instances on every call, and the previous ones are destroyed first. Button presses and
 * the Back input are turned into events for the owner. While sleep is active, OnUpdate counts down
 * a timer from the player's sleeping effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class SkillDescription : PlayerUIBehaviour
    {
        public bool AutoSleepEnabled => m_AutoSleepEnabled;
        public SkillDescriptionState CurrentState => m_CurrentState;

        public OutlineSelectable WakeupButton => m_WakeUpButton;
        public OutlineSelectable AutoSleepButton => m_AutoSleepButton;
        /// <summary>
        /// How long learning a skill takes. This class only exposes it; callers decide how it is
        /// used.
        /// </summary>
        public float LearnTime => m_LearnTime;

        [Header("Main Fields")]
        [SerializeField] private float m_LearnTime = 1f;

        [Header("Prefabs")]
        [SerializeField] private WorkshopIngredientIcon m_IngredientPrefab;
        [SerializeField] private Text m_Title;
        [SerializeField] private Text m_Description;
        [SerializeField] private Image m_Icon;

        [Header("Required State")]
        [SerializeField] private Text m_Required;
        [SerializeField] private GameObject m_RedGradient;

        [Header("Experience State")]
        [SerializeField] private GameObject m_Experience;
        [SerializeField] private Slider m_ExperienceProgress;
        [SerializeField] private Text m_ExperiencePoints;
        [SerializeField] private Text m_ExperienceNext;

        [Header("Required State")]
        [SerializeField] private Text m_RequiredTitle;
        [SerializeField] private RectTransform m_RequiredRoot;

        [Header("Sleep State")]
        [SerializeField] private GameObject m_SleepButtonsRoot;
        [SerializeField] private GameObject m_SleepTimerRoot;
        [SerializeField] private Text m_SleepTimerText;
        [SerializeField] private Image m_SleepTimerFill;
        [SerializeField] private OutlineSelectable m_WakeUpButton;
        [SerializeField] private OutlineSelectable m_AutoSleepButton;
        [SerializeField] private Text m_AutoSleepText;

        private SkillSelectable m_Skill;
        private SkillBranch m_Branch;
        private SkillDescriptionState m_CurrentState = SkillDescriptionState.None;
        /// <summary>
        /// Requirement icons created by the last Refresh. They are destroyed and cleared at the
        /// start of the next call, so lists never pile up.
        /// </summary>
        private List<WorkshopIngredientIcon> m_Ingredients = new List<WorkshopIngredientIcon>();
        private Player m_Player;
        /// <summary>
        /// Auto-sleep toggle. It is reset to false only when entering SleepNotActivated, so its
        /// value carries into a later SleepActivated refresh and changes each time the auto-sleep
        /// button is pressed.
        /// </summary>
        private bool m_AutoSleepEnabled;

        /// <summary>
        /// Input mappings built in OnInit. The Back handler removes this set before raising
        /// Canceled.
        /// </summary>
        private MappingSet m_Mappings;

        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event Action<SkillSelectable, SkillBranch> LearnButtonSubmitted = (a, b) => { };
        public event Action<SkillDescriptionState> Canceled = a => { };
        public event Action<CustomSelectable> SleepConfirmed = a => { };
        public event Action<CustomSelectable> UpgradeConfirmed = a => { };
        public event Action<CustomSelectable> PackupConfirmed = a => { };
        public event Action WakeUpButtonSubmitted = () => { };

        public event Action<string> InfoSectionRefreshedInDescription = a => { };

        /// <summary>
        /// Passes null for both skill and branch. Use it only with modes that read neither field:
        /// UpgradeInfo, the two sleep modes, or Packup.
        /// </summary>
        public void Refresh(SkillDescriptionState state, Player player)
        {
            Refresh(state, player, null, null);
        }

        /// <summary>
        /// Passes a null skill, so it suits BranchHeader but not Skill, which reads m_Skill.
        /// </summary>
        public void Refresh(SkillDescriptionState state, Player player, SkillBranch branch)
        {
            Refresh(state, player, null, branch);
        }

        public void Refresh(SkillDescriptionState state, Player player, SkillSelectable skill, SkillBranch branch)
        {
            // The panel is hidden in OnInit and only becomes visible here. Any Refresh call shows
            // it.
            gameObject.SetActive(true);

            foreach (var ingredient in m_Ingredients)
            {
                Destroy(ingredient.gameObject);
            }

            m_Ingredients.Clear();
            m_Skill = skill;
            m_Branch = branch;
            m_Player = player;
            m_CurrentState = state;

            // Baseline visibility: icon, title and description are shown and every optional
            // section is hidden. Each case below turns on only what it needs, so no section from
            // an earlier mode stays visible.
            m_Icon.gameObject.SetActive(true);
            m_Title.gameObject.SetActive(true);
            m_Description.gameObject.SetActive(true);
            m_Required.gameObject.SetActive(false);
            m_RedGradient.gameObject.SetActive(false);
            m_Experience.gameObject.SetActive(false);
            m_RequiredRoot.gameObject.SetActive(false);
            m_RequiredTitle.gameObject.SetActive(false);
            m_SleepButtonsRoot.gameObject.SetActive(false);
            m_SleepTimerRoot.gameObject.SetActive(false);

            // Runs before the switch, so every mode needs the player to have a current building,
            // even modes that never use it.
            var currentBuilding = m_Player.Buildings.GetCurrentBuilding();

            switch (state)
            {
                case SkillDescriptionState.Skill:
                {
                    var exp = Player.Experience.Get(m_Branch.type);
                    m_Icon.sprite = m_Skill.Skill.icon;
                    m_Title.text = m_Skill.Skill.LocalizedName.ToUpper();
                    m_Description.text = m_Skill.Skill.LocalizedDescription;

                    // Checks run in order. A skill whose shelter level is too high shows the
                    // shelter upgrade it needs, for example "… 3" for the third skill in a row.
                    // Otherwise a skill with no points shows "requires". Only a skill passing both
                    // checks hides the warning.
                    if (m_Skill.Locked)
                    {
                        m_Required.gameObject.SetActive(true);
                        m_RedGradient.SetActive(true);
                        m_Required.text =
                            ("Interface:Building:ShelterUpgrade".T().ToUpper() + " " + m_Skill.SkillLevelInShelter);
                    }
                    else if (!m_Skill.EnoughPoints)
                    {
                        m_Required.text = "Interface:Requires".T().ToUpper();
                        m_Required.gameObject.SetActive(true);
                        m_RedGradient.SetActive(true);
                    }
                    else
                    {
                        m_Required.gameObject.SetActive(false);
                        m_RedGradient.SetActive(false);
                    }
                    break;
                }

                case SkillDescriptionState.BranchHeader:
                {
                    m_Icon.sprite = m_Branch.icon;
                    m_Title.text = m_Branch.LocalizedName.ToUpper();
                    m_Description.text = m_Branch.LocalizedDescription;

                    var exp = m_Player.Experience.Get(m_Branch.type);
                    m_Experience.gameObject.SetActive(true);
                    m_ExperienceProgress.value = exp.Progress;
                    m_ExperiencePoints.text = exp.Points.ToString();

                    // A Next of zero marks the top level. Otherwise the progress text truncates
                    // both numbers, so a Value of 45.8 with a Next of 100 displays as "45/100".
                    if (exp.Next != 0)
                    {
                        m_ExperienceNext.text = (int) exp.Value + "/" + (int) exp.Next;
                    }
                    else
                    {
                        m_ExperienceNext.text = "Interface:Maximum".T();
                    }
                    break;
                }

                case SkillDescriptionState.UpgradeInfo:
                {
                    byte currLevel = currentBuilding.Level;

                    // Below level 8, the text keys are built from the next level, so level 3 reads
                    // the "Upgrade:Shelter4" strings. At level 8 or above, the fixed max-level
                    // text is shown instead, with the red gradient and no requirement list.
                    if (currLevel < 8)
                    {
                        m_Icon.gameObject.SetActive(false);

                        m_RequiredRoot.gameObject.SetActive(true);
                        m_RequiredTitle.gameObject.SetActive(true);

                        m_Title.text = ("Upgrade:Shelter" + (currLevel + 1)).T().ToUpper();
                        m_Description.text = ("Upgrade:Shelter" + (currLevel + 1) + "_Desc").T();

                        // The warning only adds the red gradient and message. The cost icons below
                        // are still listed so the player can see what is missing.
                        if (!m_Player.Buildings.CanUpgradeCurrentBuilding(m_Player.Inventory, currentBuilding.Inventory))
                        {
                            m_RedGradient.SetActive(true);
                            m_Required.gameObject.SetActive(true);
                            m_Required.text = "Interface:Building:Sleep:NoRes".T().ToUpper();
                        }

                        // Walks every ResourceType value and creates an icon only when the cost is
                        // positive, so free resources do not appear. The snapshot gets both the
                        // player's inventory and the building's inventory.
                        foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
                        {
                            var amount = currentBuilding.UpgradeCost.GetAmount(type, m_Player);

                            if (amount > 0)
                            {
                                var ingredient = Instantiate(m_IngredientPrefab, m_RequiredRoot);
                                var snapshot = new RequiredIngredientSnapshot(type.ToString(), amount, Player.Inventory, currentBuilding.Inventory);
                                ingredient.Init(snapshot);
                                m_Ingredients.Add(ingredient);
                            }
                        }
                    }
                    else
                    {
                        m_Icon.gameObject.SetActive(false);
                        m_Title.text = "Upgrade:ShelterMax".T();
                        m_Description.text = "Upgrade:ShelterMax_Desc".T();
                        m_RedGradient.SetActive(true);
                    }
                    break;
                }

                case SkillDescriptionState.SleepNotActivated:
                {
                    m_Icon.gameObject.SetActive(false);

                    m_RequiredRoot.gameObject.SetActive(true);
                    m_RequiredTitle.gameObject.SetActive(true);

                    m_Title.text = "Interface:Building:Sleep".T().ToUpper();
                    m_Description.text = "Interface:Building:Sleep:Desc".T();

                    // Entering the not-yet-sleeping mode always clears auto-sleep, so each new
                    // sleep starts with it off.
                    m_AutoSleepEnabled = false;

                    if (!m_Player.States.CanPayForSleeping(m_Player.Inventory, currentBuilding.Inventory))
                    {
                        m_Required.gameObject.SetActive(true);
                        m_Required.text = "Interface:Building:Sleep:NoRes".T().ToUpper();
                        m_RedGradient.SetActive(true);
                    }

                    foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
                    {
                        var amount = m_Player.States.SleepingCost.GetAmount(type, m_Player);

                        if (amount > 0)
                        {
                            var ingredient = Instantiate(m_IngredientPrefab, m_RequiredRoot);
                            var snapshot = new RequiredIngredientSnapshot(type.ToString(), amount, Player.Inventory, currentBuilding.Inventory);
                            ingredient.Init(snapshot);
                            m_Ingredients.Add(ingredient);
                        }
                    }
                    break;
                }

                case SkillDescriptionState.SleepActivated:
                {
                    m_Icon.gameObject.SetActive(false);

                    m_SleepTimerRoot.SetActive(true);
                    m_SleepButtonsRoot.SetActive(true);

                    m_Title.text = "Interface:Building:Sleep".T().ToUpper();
                    m_Description.text = "Interface:Building:Sleep:AutoDesc".T();

                    // The label names the action the button will take next: "turn off" when
                    // auto-sleep is on, "turn on" when it is off. OnAutoSleepButtonSubmited keeps
                    // the same rule.
                    m_AutoSleepText.text = m_AutoSleepEnabled
                        ? "Interface:Building:Sleep:TurnAutoOff".T().ToUpper()
                        : "Interface:Building:Sleep:TurnAuto".T().ToUpper();

                    // Here the red gradient only warns that the next sleep cannot be paid for.
                    // Sleep is already running.
                    m_RedGradient.SetActive(!m_Player.States.CanPayForSleeping(Player.Inventory,
                        currentBuilding.Inventory));
                    break;
                }

                case SkillDescriptionState.Packup:
                {
                    m_Icon.gameObject.SetActive(false);

                    m_Title.text = "Interface:Building:Fold".T().ToUpper();
                    m_Description.text = "Tip:06".T();

                    break;
                }
            }

            // Raised after every refresh with the skill's id, or with null in modes where no skill
            // was passed.
            InfoSectionRefreshedInDescription(InfoCurrentSkillId);
        }

        public string InfoCurrentSkillId => m_Skill != null ? m_Skill.Skill.id : null;

        protected override void OnInit()
        {
            gameObject.SetActive(false);

            m_AutoSleepButton.Submited += OnAutoSleepButtonSubmited;
            m_WakeUpButton.Submited += OnWakeUpButtonSubmited;

            // Acts only on the key-down phase, so a single press raises Canceled once rather than
            // for each phase.
            Action<InputKeyActionType> onBack = type =>
            {
                if (type != InputKeyActionType.Down)
                {
                    return;
                }

                MappingController.UnregisterMapping(m_Mappings);
                Canceled.Invoke(m_CurrentState);
            };

            m_Mappings = new MappingSet
            (
                "SkillDescription",
                new Dictionary<InputAction, Action<InputKeyActionType>>
                {
                    {InputAction.Back, onBack}
                }
            );
        }

        private void OnWakeUpButtonSubmited(CustomSelectable a)
        {
            WakeUpButtonSubmitted();
        }

        /// <summary>
        /// Flips the flag and relabels the button immediately, without a full Refresh.
        /// </summary>
        private void OnAutoSleepButtonSubmited(CustomSelectable a)
        {
            m_AutoSleepEnabled = !m_AutoSleepEnabled;

            m_AutoSleepText.text = m_AutoSleepEnabled
                ? "Interface:Building:Sleep:TurnAutoOff".T().ToUpper()
                : "Interface:Building:Sleep:TurnAuto".T().ToUpper();
        }

        protected override void OnUninit()
        {
            m_AutoSleepButton.Submited -= OnAutoSleepButtonSubmited;
            m_WakeUpButton.Submited -= OnWakeUpButtonSubmited;
        }

        protected override void OnUpdate()
        {
            // Only the active-sleep mode has a timer. If the sleeping effect is not found on the
            // player, the timer keeps its last text and fill.
            if (m_CurrentState == SkillDescriptionState.SleepActivated && Player != null)
            {
                var effect = Player.Effects.FirstOrDefault(e => e.Id == Player.States.SleepingEffectId);

                if (effect == null)
                {
                    return;
                }

                // Truncates the remaining time to whole seconds and splits it into minutes and
                // seconds. For example, 125.7 seconds becomes 2 minutes and 5 seconds, shown as
                // "2:05" because single-digit seconds get a leading zero.
                int seconds = (int)effect.TimeLeft, minutes = 0;

                while (seconds > 59)
                {
                    minutes += 1;
                    seconds -= 60;
                }

                m_SleepTimerText.text = string.Format("{0}:{1}{2}", minutes, (seconds < 10 ? "0" : ""), seconds);
                m_SleepTimerFill.fillAmount = effect.Percent;
            }
        }
    }
}
