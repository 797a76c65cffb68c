/*
 * Drives the shelter tab: it builds one SkillBranchUI for each branch of the skill tree with id
 * "Shelter", feeds their selection and submit events into one shared SkillDescription panel, and
 * runs the upgrade, pack-up and sleep buttons. OnInit wires every event once and OnUninit removes
 * them, while OnWindowOpened and OnWindowClosed add and remove the inventory and back-key
 * subscriptions on each opening. Timed actions (skill learning, shelter upgrade) run as coroutines
 * that fill an image and set InventoryRoot.BlockMoveSelection for their duration, and the
 * selection, back and pack-up handlers check that flag before acting. OnUpdate polls the player's
 * sleeping effect every frame to drive the sleep fill and to notice when sleep ends.
 */
namespace BrandNewUI
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <inheritdoc />
    /// <summary>
    /// Tab in shelter window. Contains all player skill tree and shelter upgrade, packup and sleep buttons.
    /// </summary>
    public class ShelterTabController : InventoryUIController
    {
        /// <summary>
        /// ID of skill tree for info section.
        /// </summary>
        private const string SkillTreeID = "Shelter";

        /// <summary>
        /// Relays the skill id each time the description panel reports that its info section was
        /// refreshed; OnInfoSectionRefreshed only passes the panel's event on to outside listeners.
        /// </summary>
        public event Action<string> InfoSectionRefreshed = delegate { };

        [SerializeField]
        [Header("References")]
        private SkillDescription m_SkillDescription = null;

        [SerializeField]
        private RectTransform m_SkillBranchLayout = null;

        /// <summary>
        /// One Text per shelter level; UpdateShelterWindowView lights a row from its sibling index
        /// in the hierarchy, not from its position in this array.
        /// </summary>
        [SerializeField]
        private Text[] m_Rows = null;

        [SerializeField]
        private Text m_LevelText = null;

        /// <summary>
        /// Seconds the upgrade fill runs before the upgrade request is sent; it is used as a
        /// divisor in UpgradeShelterButtonPressed, so it must be positive.
        /// </summary>
        [SerializeField]
        private float m_UpgradeTime = 1;

        [SerializeField]
        private KeyHint m_SelectHint = null;

        [SerializeField]
        private KeyHint m_BackHint = null;

        [SerializeField]
        [Header("Shelter buttons")]
        private OutlineSelectable m_UpgradeButton = null;

        [SerializeField]
        private Image m_UpgradeButtonFill = null;

        [SerializeField]
        private OutlineSelectable m_PackupButton = null;

        [SerializeField]
        private OutlineSelectable m_SleepButton = null;

        [SerializeField]
        private Image m_SleepButtonFill = null;

        [SerializeField]
        [Header("Main shelter window root")]
        private GameObject m_MainRoot = null;

        [SerializeField]
        [Header("Prefabs")]
        private SkillBranchUI m_SkillBranchPrefab = null;

        #region Cached Variables

        /// <summary>
        /// Filled once in OnInit in the tree's branch order; SelectFirst and AllSkillSelectables
        /// depend on that order.
        /// </summary>
        private readonly List<SkillBranchUI> m_Branches = new List<SkillBranchUI>();

        /// <summary>
        /// Built in OnInit, registered when the window opens and unregistered when it closes, so
        /// Back reaches OnBack only while the window is open.
        /// </summary>
        private MappingSet m_BackMappings;

        /// <summary>
        /// The skill last reported by OnSkillSelected; learning, cancel and reselection all act on
        /// it, and it stays null until a skill has been selected.
        /// </summary>
        private SkillSelectable m_LastSkillSelectable;

        /// <summary>
        /// Keeps LearnProcess to one run at a time; it is cleared on every window open and close.
        /// </summary>
        private bool m_LearnProcessActive;

        /// <summary>
        /// True when the previous OnUpdate found the sleeping effect; OnUpdate treats its change
        /// from true to no effect as the moment sleep ended.
        /// </summary>
        private bool m_LastFrameHasSleep;

        #endregion

        /// <summary>
        /// Chains each branch's skills with Concat; the branch list is walked now, but each
        /// branch's skills are read only when the result is enumerated.
        /// </summary>
        public IEnumerable<SkillSelectable> AllSkillSelectables
        {
            get
            {
                IEnumerable<SkillSelectable> selectables = new List<SkillSelectable>();

                foreach (var skillBranch in m_Branches)
                {
                    selectables = selectables.Concat(skillBranch.AsEnumerable());
                }

                return selectables;
            }
        }

        /// <summary>
        /// Gives null until the controller reports Initialized; after that it returns the player's
        /// skills.
        /// </summary>
        private PlayerSkills Skills
        {
            get
            {
                if (!Initialized)
                {
                    return null;
                }

                return Player.Skills;
            }
        }

        /// <summary>
        /// Fetched with GetComponent on every access, so it is null when the upgrade button carries
        /// no Highlighter.
        /// </summary>
        public Highlighter UpgradeButtonHighlighter
        {
            get
            {
                return m_UpgradeButton.GetComponent<Highlighter>();
            }
        }

        public Highlighter PackupButtonHighlighter
        {
            get
            {
                return m_PackupButton.GetComponent<Highlighter>();
            }
        }

        public string InfoCurrentSkillId
        {
            get
            {
                return m_SkillDescription.InfoCurrentSkillId;
            }
        }

        /// <summary>
        /// Finds the "Shelter" tree and throws when it is missing, then creates and wires one
        /// branch UI per branch, subscribes the buttons and the description panel, and builds the
        /// back mapping. Every subscription made here has a matching removal in OnUninit, so any
        /// handler added here also needs its removal there.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            var shelterTree = Skills.SkillStorage.trees.FirstOrDefault(t => t.id == SkillTreeID);
            if (shelterTree == null)
            {
                throw new NullReferenceException("Cant find skill tree with id Shelter");
            }

            m_SelectHint.Init(MappingController);
            m_BackHint.Init(MappingController);

            foreach (var skillBranch in shelterTree)
            {
                var uiBranch = Instantiate(m_SkillBranchPrefab);
                uiBranch.Init(m_SkillBranchLayout, skillBranch, Player);
                uiBranch.Submitted += OnSkillSubmitted;
                uiBranch.Selected += OnSkillSelected;
                uiBranch.HeaderCursorEntered += OnBranchHeaderCursorEntered;
                m_Branches.Add(uiBranch);
            }

            // The parent root's WasSelected shares OnWasSelected with the three buttons, so any
            // selection in the window updates the description panel through a single dispatcher.
            GetComponentInParent<CustomSelectableRoot>().WasSelected += OnWasSelected;

            m_UpgradeButton.Submited += OnUpgradeButtonSubmited;
            m_PackupButton.Submited += OnPackupButtonSubmited;
            m_SleepButton.Submited += OnSleepButtonSubmited;

            m_UpgradeButton.Selected += OnWasSelected;
            m_PackupButton.Selected += OnWasSelected;
            m_SleepButton.Selected += OnWasSelected;

            m_UpgradeButton.CursorEntered += OnWasSelected;
            m_PackupButton.CursorEntered += OnWasSelected;
            m_SleepButton.CursorEntered += OnWasSelected;

            m_UpgradeButton.Deselected += OnDeselect;
            m_PackupButton.Deselected += OnDeselect;
            m_SleepButton.Deselected += OnDeselect;

            m_SkillDescription.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_SkillDescription.LearnButtonSubmitted += LearnSkill;
            m_SkillDescription.Canceled += OnSkillLearnCanceled;
            m_SkillDescription.SleepConfirmed += StartSleep;
            m_SkillDescription.UpgradeConfirmed += UpgradeShelter;
            m_SkillDescription.PackupConfirmed += PackupShelter;
            m_SkillDescription.WakeUpButtonSubmitted += OnWakeUpButtonSubmitted;
            m_SkillDescription.InfoSectionRefreshedInDescription += OnInfoSectionRefreshed;

            // Back is bound to OnBack for every key action type; OnBack itself reacts only to
            // Down.
            m_BackMappings =
                new MappingSet(
                    "ShelterTabController_Back",
                    new Dictionary<InputAction, Action<InputKeyActionType>>()
                        {
                            { InputAction.Back, OnBack }
                        });
        }

        /// <summary>
        /// Lets other code trigger the back behaviour as if the key had just been pressed.
        /// </summary>
        public void InvokeBack()
        {
            OnBack(InputKeyActionType.Down);
        }

        /// <summary>
        /// Does nothing while a timed action holds BlockMoveSelection. On gamepad, when focus is on
        /// the panel's wake-up or auto-sleep button, focus goes back to the sleep button instead of
        /// closing; with no current selection nothing happens; otherwise the window closes. On
        /// other devices an active sleep is force-stopped first and the window stays open, so a
        /// second press closes it.
        /// </summary>
        private void OnBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
            {
                return;
            }

            if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
            {
                return;
            }

            if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
            {
                var currentSelectable = PlayerUIRoot.InventoryRoot.CurrentSelectable;
                if (currentSelectable == null)
                {
                    return;
                }

                if (currentSelectable.Equals(m_SkillDescription.WakeupButton) ||
                    currentSelectable.Equals(m_SkillDescription.AutoSleepButton))
                {
                    m_SleepButton.Select(false);

                    return;
                }

                Window.Close();
                return;
            }

            if (m_SkillDescription.CurrentState == SkillDescriptionState.SleepActivated)
            {
                StopSleep(true);
                return;
            }

            Window.Close();
        }

        protected override void OnUninit()
        {
            base.OnUninit();

            foreach (var branch in m_Branches)
            {
                branch.UnInit();
                branch.Submitted -= OnSkillSubmitted;
                branch.Selected -= OnSkillSelected;
                branch.HeaderCursorEntered -= OnBranchHeaderCursorEntered;
            }

            m_UpgradeButton.Submited -= OnUpgradeButtonSubmited;
            m_PackupButton.Submited -= OnPackupButtonSubmited;
            m_SleepButton.Submited -= OnSleepButtonSubmited;

            // The parent root is looked up again here and may be absent during teardown, so it is
            // null-checked before its handler is removed.
            var root = GetComponentInParent<CustomSelectableRoot>();
            if (root != null)
            {
                root.WasSelected -= OnWasSelected;
            }

            m_UpgradeButton.Selected -= OnWasSelected;
            m_PackupButton.Selected -= OnWasSelected;
            m_SleepButton.Selected -= OnWasSelected;

            m_UpgradeButton.CursorEntered -= OnWasSelected;
            m_PackupButton.CursorEntered -= OnWasSelected;
            m_SleepButton.CursorEntered -= OnWasSelected;

            m_UpgradeButton.Deselected -= OnDeselect;
            m_PackupButton.Deselected -= OnDeselect;
            m_SleepButton.Deselected -= OnDeselect;

            m_SkillDescription.LearnButtonSubmitted -= LearnSkill;
            m_SkillDescription.Canceled -= OnSkillLearnCanceled;
            m_SkillDescription.SleepConfirmed -= StartSleep;
            m_SkillDescription.UpgradeConfirmed -= UpgradeShelter;
            m_SkillDescription.PackupConfirmed -= PackupShelter;
            m_SkillDescription.WakeUpButtonSubmitted -= OnWakeUpButtonSubmitted;
            m_SkillDescription.InfoSectionRefreshedInDescription -= OnInfoSectionRefreshed;
        }

        private void OnInfoSectionRefreshed(string skillId)
        {
            InfoSectionRefreshed.Invoke(skillId);
        }

        /// <summary>
        /// Forces the panel back to the not-sleeping state before focus returns to the sleep
        /// button.
        /// </summary>
        private void OnWakeUpButtonSubmitted()
        {
            StopSleep(true);

            // select sleep after wake up
            m_SleepButton.Select(false);
        }

        /// <summary>
        /// While an item is being moved, every interactable selectable that is not an inventory
        /// slot is made non-interactable, so only slots can be targeted; a null item leaves
        /// everything unchanged.
        /// </summary>
        private void OnMoveItemStateActivated(Item item)
        {
            if (item == null)
            {
                return;
            }

            var customSelectables = PlayerUIRoot.InventoryRoot
                .Where(s => s.GetComponent<InventorySlotUI>() == null && s.Interactable);

            foreach (var customSelectable in customSelectables)
            {
                customSelectable.Interactable = false;
            }
        }

        /// <summary>
        /// Makes every non-interactable selectable that is not an inventory slot interactable
        /// again, then redraws the view, because a move can change the inventory the button states
        /// depend on.
        /// </summary>
        private void OnMoveItemStateDeactivated()
        {
            var customSelectables = PlayerUIRoot.InventoryRoot
                .Where(s => s.GetComponent<InventorySlotUI>() == null && !s.Interactable);

            foreach (var customSelectable in customSelectables)
            {
                customSelectable.Interactable = true;
            }

            UpdateShelterWindowView();
        }

        /// <summary>
        /// The button path checks that the upgrade can be paid for; the panel's UpgradeConfirmed
        /// event calls UpgradeShelter directly.
        /// </summary>
        private void OnUpgradeButtonSubmited(CustomSelectable s)
        {
            if (Player.Buildings.CanUpgradeCurrentBuilding(Player.Inventory, Inventory))
            {
                UpgradeShelter(s);
            }
        }

        private void UpgradeShelter(CustomSelectable a)
        {
            StartCoroutine(UpgradeShelterButtonPressed());
        }

        /// <summary>
        /// Fills the upgrade button over m_UpgradeTime while the button and selection movement are
        /// locked, then unlocks them, sends the upgrade request with UpdateShelterWindowView as its
        /// callback, and shows the upgrade info. If another upgrade cannot be paid for, focus is
        /// put back on the upgrade button.
        /// </summary>
        private IEnumerator UpgradeShelterButtonPressed()
        {
            float time = 0;
            m_UpgradeButtonFill.fillAmount = 0;

            m_UpgradeButton.Interactable = false;
            PlayerUIRoot.InventoryRoot.BlockMoveSelection = true;

            while (time <= m_UpgradeTime)
            {
                float t = time / m_UpgradeTime;
                // The loop ends once time passes m_UpgradeTime, so the last drawn frame can fall
                // short of full; for example with m_UpgradeTime 1 and a last frame at time 0.98, t
                // is 0.98 and is snapped to 1, so the bar shows full.
                if (t > 0.975f)
                {
                    t = 1;
                }

                m_UpgradeButtonFill.fillAmount = t;

                time += Time.deltaTime;
                yield return null;
            }

            m_UpgradeButton.Interactable = true;
            PlayerUIRoot.InventoryRoot.BlockMoveSelection = false;
            m_UpgradeButtonFill.fillAmount = 0;

            Player.Buildings.AuthUpgradeCurrentBuilding(UpdateShelterWindowView, Player.Inventory, Inventory);
            m_SkillDescription.Refresh(SkillDescriptionState.UpgradeInfo, Player);

            if (!Player.Buildings.CanUpgradeCurrentBuilding(Player.Inventory, Inventory))
            {
                m_UpgradeButton.Select(false);
            }
        }

        /// <summary>
        /// Hides the description panel only when the deselected selectable is an inventory slot;
        /// any other deselection leaves it shown.
        /// </summary>
        private void OnDeselect(CustomSelectable s)
        {
            if (s != null && s.GetComponent<InventorySlotUI>() != null)
            {
                m_SkillDescription.gameObject.SetActive(false);
            }
        }

        private void OnPackupButtonSubmited(CustomSelectable s)
        {
            PackupShelter(s);
        }

        /// <summary>
        /// Ignored while a timed action runs. Otherwise it sends the pack-up request, force-wakes
        /// the player, closes the window and returns the player to the normal state, in that order.
        /// </summary>
        private void PackupShelter(CustomSelectable a)
        {
            if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
            {
                return;
            }

            Player.Buildings.AuthPackupCurrentBuilding();
            StopSleep(true);
            Window.Close();
            Player.States.CmdNormal();
        }

        /// <summary>
        /// The button path checks that sleeping can be paid for; the panel's SleepConfirmed event
        /// calls StartSleep directly.
        /// </summary>
        private void OnSleepButtonSubmited(CustomSelectable s)
        {
            if (Player.States.CanPayForSleeping(Player.Inventory, Inventory))
            {
                StartSleep(s);
            }
        }

        /// <summary>
        /// Sends the sleep command every time, but moves the panel to SleepActivated only when it
        /// is currently showing SleepNotActivated, so other panel states are left as they are.
        /// </summary>
        private void StartSleep(CustomSelectable a)
        {
            Player.States.CmdSleep();
            if (m_SkillDescription.CurrentState == SkillDescriptionState.SleepNotActivated)
            {
                m_SkillDescription.Refresh(SkillDescriptionState.SleepActivated, Player);
            }
        }

        /// <summary>
        /// Resets the fill, sends the wake command and clears m_LastFrameHasSleep. The panel
        /// returns to SleepNotActivated when it shows SleepActivated with auto-sleep off, or when
        /// sleep cannot be paid for, or when forced (&amp;&amp; binds tighter than ||). For
        /// example, with auto-sleep on, sleep affordable and force false, the panel stays in
        /// SleepActivated so OnUpdate can start the next sleep.
        /// </summary>
        private void StopSleep(bool force = false)
        {
            m_SleepButtonFill.fillAmount = 0;
            Player.States.CmdWakeUp();
            m_LastFrameHasSleep = false;

            if (m_SkillDescription.CurrentState == SkillDescriptionState.SleepActivated &&
                m_SkillDescription.AutoSleepEnabled == false ||
                Player.States.CanPayForSleeping(Player.Inventory, Inventory) == false ||
                force)
            {
                m_SkillDescription.Refresh(SkillDescriptionState.SleepNotActivated, Player);
            }
        }

        /// <summary>
        /// Sends the skill upgrade, redraws the view and shows the skill again. When the skill has
        /// reached its s.levels or the branch has no points left, focus is put back on the last
        /// selected skill.
        /// </summary>
        private void OnSkillLearnSubmitted(Skill s, SkillBranch b)
        {
            Player.Skills.AuthUpgradeSkill(s, b.type);
            UpdateShelterWindowView();

            m_SkillDescription.Refresh(SkillDescriptionState.Skill, Player, m_LastSkillSelectable, b);

            if (Player.Skills.SkillLevel(s) == s.levels || Player.Experience.Get(b.type).Points == 0)
            {
                m_LastSkillSelectable.Select(false);
            }
        }

        private void OnInventoryChanged(int a)
        {
            UpdateShelterWindowView();
        }

        /// <summary>
        /// Returns focus to the control that opened the panel in the given state; any state not
        /// listed leaves focus where it is.
        /// </summary>
        private void OnSkillLearnCanceled(SkillDescriptionState state)
        {
            switch (state)
            {
                case SkillDescriptionState.Skill:
                    m_LastSkillSelectable.Select(false);
                    break;
                case SkillDescriptionState.UpgradeInfo:
                    m_UpgradeButton.Select(false);
                    break;
                case SkillDescriptionState.SleepNotActivated:
                case SkillDescriptionState.SleepActivated:
                    m_SleepButton.Select(false);
                    break;
                case SkillDescriptionState.Packup:
                    m_PackupButton.Select(false);
                    break;
            }
        }

        /// <summary>
        /// Hides the panel, subscribes to inventory and move-item events for this opening, clears
        /// both fills and redraws. On gamepad the first skill is selected so that something has
        /// focus.
        /// </summary>
        protected override void OnWindowOpened()
        {
            if (!Initialized)
            {
                return;
            }

            m_SkillDescription.gameObject.SetActive(false);

            Player.Inventory.SlotChanged += OnInventoryChanged;
            PlayerUIRoot.InventoryRoot.MoveItemStateActivated += OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated += OnMoveItemStateDeactivated;

            m_SleepButtonFill.fillAmount = 0;
            m_UpgradeButtonFill.fillAmount = 0;
            UpdateShelterWindowView();

            if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
            {
                SelectFirst();
            }

            MappingController.RegisterMapping(m_BackMappings);

            m_LearnProcessActive = false;

            base.OnWindowOpened();
        }

        /// <summary>
        /// Removes this opening's subscriptions, tells the buildings to close the current building
        /// and unregisters Back before the base close runs.
        /// </summary>
        protected override void OnWindowClosed()
        {
            if (!Initialized)
            {
                return;
            }

            Player.Inventory.SlotChanged -= OnInventoryChanged;
            PlayerUIRoot.InventoryRoot.MoveItemStateActivated -= OnMoveItemStateActivated;
            PlayerUIRoot.InventoryRoot.MoveItemStateDeactivated -= OnMoveItemStateDeactivated;

            Player.Buildings.CmdCloseCurrentBuilding();

            MappingController.UnregisterMapping(m_BackMappings);

            m_LearnProcessActive = false;

            base.OnWindowClosed();
        }

        /// <summary>
        /// Throws when there is no shelter info, then updates the level text and rows, every
        /// branch, the shelter slots and the button alphas. Unaffordable upgrade and sleep buttons
        /// are only dimmed to 0.2 alpha with a zero-duration fade; their submit handlers still
        /// check cost.
        /// </summary>
        private void UpdateShelterWindowView()
        {
            var shelterBuilding = Player.Buildings.ShelterInfo;
            if (shelterBuilding == null)
            {
                throw new NullReferenceException();
            }

            m_LevelText.text = shelterBuilding.Level.ToString();

            // if max level - disable upgrade button
            if (shelterBuilding.Level == 8)
            {
                m_UpgradeButton.Interactable = false;
                m_UpgradeButton.OnDeselect();
            }

            // fill level lines
            foreach (var ln in m_Rows)
            {
                var col = Color.white;
                // Example: at level 3 the row at sibling index 2 gives 3 <= 3 and is drawn opaque,
                // while index 3 gives 4 > 3 and is drawn at 0.15 alpha.
                col.a = ln.transform.GetSiblingIndex() + 1 <= shelterBuilding.Level ? 1 : 0.15f;
                ln.color = col;
            }

            foreach (var branch in m_Branches)
            {
                branch.UpdateBranch();
            }

            // Each slot is cast with as; a slot that is not a ShelterInventorySlot becomes null
            // and the Init call throws.
            for (var i = 0; i < m_Slots.Count; i++)
            {
                (m_Slots[i] as ShelterInventorySlot).Init(i, 5, 1, shelterBuilding);
            }

            m_UpgradeButton.CrossFadeAlpha(
                Player.Buildings.CanUpgradeCurrentBuilding(Player.Inventory, Inventory) ? 1 : 0.2f, 0);
            m_SleepButton.CrossFadeAlpha(Player.States.CanPayForSleeping(Player.Inventory, Inventory) ? 1 : 0.2f, 0);
        }

        /// <summary>
        /// Ignored while a timed action runs; LearnProcess works on m_LastSkillSelectable
        /// throughout, and this guard keeps it from being replaced during the fill.
        /// </summary>
        private void OnSkillSelected(CustomSelectable s, SkillBranch branch)
        {
            if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
            {
                return;
            }

            m_LastSkillSelectable = s as SkillSelectable;
            m_SkillDescription.Refresh(SkillDescriptionState.Skill, Player, m_LastSkillSelectable, branch);
        }

        private void OnBranchHeaderCursorEntered(SkillBranchUI branchUI)
        {
            if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
            {
                return;
            }

            m_SkillDescription.Refresh(SkillDescriptionState.BranchHeader, Player, null, branchUI.Branch);
        }

        /// <summary>
        /// Single dispatcher for window selections. Skills are skipped because their branch raises
        /// Selected separately; the upgrade, sleep and pack-up buttons each show their own panel
        /// state, with sleep chosen by whether the player is currently in SleepingState; any other
        /// selectable inside a branch UI shows that branch's header.
        /// </summary>
        private void OnWasSelected(CustomSelectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            if (selectable is SkillSelectable)
            {
                return;
            }

            if (selectable.Equals(m_UpgradeButton))
            {
                m_SkillDescription.Refresh(SkillDescriptionState.UpgradeInfo, Player);

                return;
            }

            if (selectable.Equals(m_SleepButton))
            {
                if (Player.States.CurrentState is PlayerStateController.SleepingState)
                {
                    m_SkillDescription.Refresh(SkillDescriptionState.SleepActivated, Player);
                }
                else
                {
                    m_SkillDescription.Refresh(SkillDescriptionState.SleepNotActivated, Player);
                }

                return;
            }

            if (selectable.Equals(m_PackupButton))
            {
                m_SkillDescription.Refresh(SkillDescriptionState.Packup, Player);

                return;
            }

            var skillBranchUi = selectable.GetComponentInParent<SkillBranchUI>();
            if (skillBranchUi != null)
            {
                m_SkillDescription.Refresh(SkillDescriptionState.BranchHeader, Player, null, skillBranchUi.Branch);
            }
        }

        /// <summary>
        /// Learning starts only when the branch has unspent points, but the description panel is
        /// shown in either case.
        /// </summary>
        private void OnSkillSubmitted(CustomSelectable s, SkillBranch branch)
        {
            if (Player.Experience.Get(branch.type).Points > 0)
            {
                LearnSkill(s, branch);
            }

            m_SkillDescription.gameObject.SetActive(true);
        }

        private void LearnSkill(CustomSelectable s, SkillBranch b)
        {
            StartCoroutine(LearnProcess(s, b));
        }

        /// <summary>
        /// Exits at once when a learn is already running or the skill is fully learned. Otherwise
        /// it plays the "drum" sound, locks selection movement and the skill, fills it over the
        /// panel's LearnTime with the same snap above 0.975, then submits the learn and unlocks
        /// everything.
        /// </summary>
        private IEnumerator LearnProcess(CustomSelectable s, SkillBranch b)
        {
            if (m_LearnProcessActive || (s as SkillSelectable).FullLearned)
            {
                yield break;
            }

            m_LearnProcessActive = true;
            float time = 0;
            m_LastSkillSelectable.Fill.fillAmount = 0;
            Singleton<AudioSystem>.GetInstance().PlayOverlaySound("drum", false);
            PlayerUIRoot.InventoryRoot.BlockMoveSelection = true;
            m_LastSkillSelectable.Interactable = false;

            while (time <= m_SkillDescription.LearnTime)
            {
                float t = time / m_SkillDescription.LearnTime;
                if (t > 0.975f)
                {
                    t = 1;
                }

                m_LastSkillSelectable.Fill.fillAmount = t;
                time += Time.deltaTime;
                yield return null;
            }

            OnSkillLearnSubmitted((s as SkillSelectable).Skill, b);
            m_LastSkillSelectable.Interactable = true;
            m_LastSkillSelectable.Fill.fillAmount = 0;
            PlayerUIRoot.InventoryRoot.BlockMoveSelection = false;
            m_LearnProcessActive = false;
        }

        /// <summary>
        /// Focuses the first skill of the first branch; nothing happens when there are no branches
        /// or the first branch has no skills.
        /// </summary>
        private void SelectFirst()
        {
            var skillBranch = m_Branches.FirstOrDefault();
            if (skillBranch == null)
            {
                return;
            }

            var foundSkillSelectable = skillBranch.FirstOrDefault();

            if (foundSkillSelectable != null)
            {
                foundSkillSelectable.Select(false);
            }
        }

        /// <summary>
        /// Looks up the sleeping effect each frame. When it is gone after a frame that had it,
        /// sleep has ended: StopSleep runs, and with auto-sleep on a new sleep starts at once.
        /// While the effect exists the fill follows its Percent, which is written only when above
        /// zero.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            var sleepEffect = Player.Effects
                .FirstOrDefault(e => e.Id == Player.States.SleepingEffectId);

            if (sleepEffect == null)
            {
                if (m_LastFrameHasSleep)
                {
                    StopSleep();

                    if (m_SkillDescription.AutoSleepEnabled)
                    {
                        StartSleep(m_SleepButton);
                    }
                }

                return;
            }

            if (sleepEffect.Percent > 0)
            {
                m_SleepButtonFill.fillAmount = sleepEffect.Percent;
            }

            m_LastFrameHasSleep = true;
        }

        #region Coroutines

        /// <summary>
        /// Created on the first StartCoroutine call with this object's name as owner, and null
        /// until then.
        /// </summary>
        private JobMaker _ownJobMaker;

        /// <summary>
        /// Hides the inherited StartCoroutine so that the routines in this class are run by the
        /// JobMaker instead of this component.
        /// </summary>
        protected new Coroutine StartCoroutine(IEnumerator routine)
        {
            if (_ownJobMaker == null)
            {
                _ownJobMaker = JobMaker.CreateJobMakerWithOwner(gameObject.name);
            }

            return _ownJobMaker.StartCoroutine(routine);
        }

        /// <summary>
        /// Stops the routine on the JobMaker when one exists and also on the base component, so a
        /// routine started either way is stopped.
        /// </summary>
        protected new void StopCoroutine(Coroutine routine)
        {
            if (_ownJobMaker != null)
            {
                _ownJobMaker.StopCoroutine(routine);
            }

            base.StopCoroutine(routine);
        }

        protected new void StopCoroutine(IEnumerator routine)
        {
            if (_ownJobMaker != null)
            {
                _ownJobMaker.StopCoroutine(routine);
            }

            base.StopCoroutine(routine);
        }

        /// <summary>
        /// Stops everything on both the JobMaker and the base component.
        /// </summary>
        protected new void StopAllCoroutines()
        {
            if (_ownJobMaker != null)
            {
                _ownJobMaker.StopAllCoroutines();
            }

            base.StopAllCoroutines();
        }

        #endregion
    }
}
