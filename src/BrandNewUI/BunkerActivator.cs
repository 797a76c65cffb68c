/*
 * Drives the reserve-reactor terminal window, showing whether the hub day counter is running and
 * letting the player start or restart it. SetObjectUID resolves the generator terminal from the
 * object UID and hands it to the bunker map. OnInit wires key hints, selectable input, window
 * events and the day-counter event. Every time the window opens, OnWindowOpened redraws the title,
 * state, progress, button and info text. The activate button resets the counter, puts the
 * generator into its working state if it is not there yet, and redraws the view through the same
 * method.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class BunkerActivator : PlayerUIBehaviour, IObjectWindow
    {
        /// <summary>
        /// Room map that is refreshed and faded in while the counter runs, and hidden at once while
        /// it is off.
        /// </summary>
        [SerializeField] private BunkerStatusMap m_BunkerStatusMap;

        [SerializeField] private Text m_MainTitle;
        [SerializeField] private Text m_State;
        [SerializeField] private Text m_DaysLeftTitle;
        [SerializeField] private Text m_DaysLeftCount;
        [SerializeField] private Image m_Progress;
        [SerializeField] private Image m_Gradient;
        [SerializeField] private Text m_Info;
        [SerializeField] private Text m_ButtonText;

        [SerializeField] private CustomSelectable m_ActivateButton;
        [SerializeField] private KeyHint[] m_Hints;

        [Header("Colors")]
        [SerializeField] private Color m_GradientRed;
        [SerializeField] private Color m_GradientGreen;
        [SerializeField] private Color m_StateRed;
        [SerializeField] private Color m_StateGreen;

        private CustomSelectableRoot m_SelectableRoot;
        /// <summary>
        /// Looked up once on first use and then cached.
        /// </summary>
        private CustomSelectableRoot SelectableRoot
        {
            get
            {
                if (m_SelectableRoot == null)
                    m_SelectableRoot = GetComponent<CustomSelectableRoot>();

                return m_SelectableRoot;
            }
        }

        private HubDayCounter m_HubDayCounter;
        private Hub.HubMainGeneratorTerminal m_Generator;

        private IWindow m_Window;

        public KeyValueStorage.UID ObjectUID { get; private set; }

        private IWindow Window
        {
            get
            {
                if (m_Window == null)
                    m_Window = GetComponent<IWindow>();

                return m_Window;
            }
        }

        /// <summary>
        /// Ignored until OnInit has run. After that it sets which generator the button and the map
        /// act on.
        /// </summary>
        public void SetObjectUID(KeyValueStorage.UID objectUID)
        {
            // Before initialization the UID is dropped and m_Generator stays null.
            if (!Initialized) return;

            ObjectUID = objectUID;

            m_Generator = Locator.ObjectCreator.Get<Hub.HubMainGeneratorTerminal>(objectUID);
            m_BunkerStatusMap.SetGenerator(m_Generator);
        }

        protected override void OnInit()
        {
            foreach (KeyHint hint in m_Hints)
                hint.Init(MappingController);

            m_HubDayCounter = Locator.DayNightControl.HubCounter;

            SelectableRoot.Init(MappingController);
            // Input mapping stays unregistered while the window is closed. OnWindowOpened
            // registers it and OnWindowClosed removes it again.
            SelectableRoot.UnregisterMapping();

            Window.Opened += OnWindowOpened;
            Window.Closed += OnWindowClosed;

            m_ActivateButton.Submited += OnActivateClick;

            m_HubDayCounter.DayCountChanged += OnDayCountChanged;
        }

        protected override void OnUninit()
        {
            Window.Opened -= OnWindowOpened;

            m_ActivateButton.Submited -= OnActivateClick;
            m_HubDayCounter.DayCountChanged -= OnDayCountChanged;
        }

        protected override void OnUpdate()
        {

        }

        private void OnWindowClosed()
        {
            SelectableRoot.UnregisterMapping();
        }

        private void OnWindowOpened()
        {
            m_MainTitle.text = "Dialog:S12HomeSweetHome:SecondReserveReactor".T();

            if (m_HubDayCounter.Active)
            {
                // The float cast keeps this from being integer division, which would give 0 for
                // every day short of the maximum. For example, DayCount 3 and MaxDays 10 fill the
                // bar to 0.3.
                m_Progress.fillAmount = (float)m_HubDayCounter.DayCount / m_HubDayCounter.MaxDays;
                m_State.text = "Simple:On".T().ToUpper();
                m_State.color = m_StateGreen;
                m_Gradient.color = m_GradientGreen;

                m_DaysLeftTitle.color = Color.white;
                m_DaysLeftCount.color = Color.white;
                m_DaysLeftCount.text = m_HubDayCounter.DayCount.ToString();

                m_ButtonText.text = "Dialog:S12HomeSweetHome:ReactorButtonStabilize".T().ToUpper();
                // The "[days]" placeholder in the localized text is replaced with MaxDays.
                m_Info.text = "Dialog:S12HomeSweetHome:ReactorInfo2".T(new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "[days]", m_HubDayCounter.MaxDays.ToString() }
                });

                m_BunkerStatusMap.RefreshMapView();
                m_BunkerStatusMap.Activate(true);
            }
            else
            {
                m_Progress.fillAmount = 0;
                m_State.text = "Simple:Off".T().ToUpper();
                m_State.color = m_StateRed;
                m_Gradient.color = m_GradientRed;

                m_ButtonText.text = "Dialog:S12HomeSweetHome:ReactorButtonActivate".T().ToUpper();
                m_Info.text = "Dialog:S12HomeSweetHome:ReactorInfo1".T();

                // Passing true for force sets the map alpha to 0 at once instead of fading it out.
                m_BunkerStatusMap.Activate(false, true);
            }

            // Runs after both branches, so it overrides either info text. For example, with
            // MaxDays 10 it applies only when DayCount is 11.
            if (m_HubDayCounter.DayCount - m_HubDayCounter.MaxDays == 1)
                m_Info.text = "Dialog:S12HomeSweetHome:ReactorInfo3".T();

            SelectableRoot.RegisterMapping();
        }

        private void OnDayCountChanged(int days)
        {
            // The bar uses the days passed in by the event, while the label reads DayCount back
            // from the counter.
            m_Progress.fillAmount = (float)days / m_HubDayCounter.MaxDays;
            m_DaysLeftCount.text = m_HubDayCounter.DayCount.ToString();
        }

        private void OnActivateClick(CustomSelectable a)
        {
            if (m_Generator == null)
            {
                Debug.LogError("MainGenerator is null!");
                return;
            }

            // Resets the counter and moves the generator to its working state only when it
            // differs. Calling OnWindowOpened afterwards refreshes the view without closing the
            // window.
            m_HubDayCounter.CmdReset();

            if (!m_Generator.State.IsEqual(m_Generator.WorkingState))
                m_Generator.CmdSetState(m_Generator.WorkingState);

            OnWindowOpened();
        }
    }
}
