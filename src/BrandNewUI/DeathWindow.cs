/*
 * Runs the death screen: shows how many days the player survived and offers a resurrect button.
 * Its input mapping and its button and player-state subscriptions are added when the window opens
 * and removed when it closes. The window closes itself as soon as the player leaves the Death
 * state, whether or not the resurrect button caused it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class DeathWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
    {
        [SerializeField] private CustomSelectable m_ResurrectButton;
        [SerializeField] private Text m_DayCountText;

        /// <summary>
        /// Shared no-op callback bound to the Back action.
        /// </summary>
        private Action<InputKeyActionType> m_EmptyCallback = (a) => { };
        private MappingSet m_BackMappings;

        private IWindow m_Window;

        public KeyValueStorage.UID ObjectUID { get; private set; }

        private IWindow Window
        {
            get
            {
                if (m_Window != null)
                    return m_Window;

                // Looked up once and cached, like the other windows' accessors.
                return m_Window = GetComponent<IWindow>();
            }
        }

        void Awake()
        {
            // Starts hidden. It is shown only when the window is opened.
            gameObject.SetActive(false);
        }

        protected override void OnInit()
        {
            Root.Init(MappingController);

            Window.Opened += OnWindowOpened;
            Window.Closed += OnWindowClosed;

            // Registered only while the window is open, so Back is bound to an action that does
            // nothing.
            m_BackMappings = new MappingSet("DeathWindow_Back",
                new Dictionary<InputAction, Action<InputKeyActionType>>()
                {
                    { InputAction.Back, m_EmptyCallback },
                }
                );
        }

        protected override void OnUninit()
        {
            Window.Opened -= OnWindowOpened;
            Window.Closed -= OnWindowClosed;
        }

        /// <summary>
        /// Subscriptions are added on every open and removed in OnWindowClosed, so they stay
        /// balanced across repeated opens.
        /// </summary>
        private void OnWindowOpened()
        {
            m_ResurrectButton.Submited += OnResurrectButtonSubmitted;
            Player.States.StateChanged += OnPlayerStateChanged;

            UpdateView();

            MappingController.RegisterMapping(m_BackMappings);

            Root.RegisterMapping();
        }

        private void OnWindowClosed()
        {
            m_ResurrectButton.Submited -= OnResurrectButtonSubmitted;
            Player.States.StateChanged -= OnPlayerStateChanged;

            MappingController.UnregisterMapping(m_BackMappings);

            Root.UnregisterMapping();
        }

        private void OnResurrectButtonSubmitted(CustomSelectable obj)
        {
            Player.CmdResurrectSelf();
        }

        private void OnPlayerStateChanged(PlayerStateController.State from, PlayerStateController.State to)
        {
            // Any state other than Death closes the window, for example once resurrection
            // succeeds.
            if ((PlayerStateController.StateCode)to != PlayerStateController.StateCode.Death)
            {
                Window.Close();
            }
        }

        protected override void OnUpdate()
        {
            var curState = (PlayerStateController.StateCode)Player.States.CurrentState;
        }

        private void UpdateView()
        {
            int days = Locator.DayNightControl.GetSurvivedDays(Player.UID);
            // For example, 5 survived days gives the localized label, a space, then "5".
            m_DayCountText.text = "Interface:deathdayscount".T() + " " + days;
        }

        protected override void WasSelected(CustomSelectable s)
        {
        }

        /// <summary>
        /// Only stores the UID. The window does not resolve any object from it.
        /// </summary>
        void IObjectWindow.SetObjectUID(KeyValueStorage.UID objectUID)
        {
            ObjectUID = objectUID;
        }
    }
}
