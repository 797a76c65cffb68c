/*
 * Modal window shown while the player sleeps. Open stores an optional callback, shows the window
 * and takes input focus. While enabled, the window listens for player state changes and closes
 * itself as soon as the state is no longer a sleeping state. Pressing the wake-up button asks the
 * player to wake and then closes. Every Close hides the window, releases input and runs the stored
 * callback.
 */
using System;
using UnityEngine;

namespace BrandNewUI
{
    public class SleepingWindow : SelectableRootPlayerUIBehaviour
    {
        [SerializeField] private OutlineSelectable m_WakeUpButton;
        [SerializeField] private UnityEngine.UI.Image m_SleepingProgressBar;

        private Action m_Finished = () => { };

        protected override void OnInit()
        {
            gameObject.SetActive(false);
            m_WakeUpButton.Submited += OnWakeupButtonPressed;
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            m_WakeUpButton.Submited -= OnWakeupButtonPressed;
        }

        private void OnEnable()
        {
            if (!Initialized)
            {
                return;
            }

            // Subscribing here and unsubscribing in OnDisable ties the listener to visibility. A
            // hidden window never reacts to state changes.
            Player.States.StateChanged += States_StateChanged;
        }

        private void States_StateChanged(PlayerStateController.State oldState, PlayerStateController.State newState)
        {
            if (!(newState is PlayerStateController.SleepingState))
            {
                Close();
            }
        }

        private void OnDisable()
        {
            if (!Initialized)
            {
                return;
            }

            Player.States.StateChanged -= States_StateChanged;
        }

        public void Open(Action onFinished = null)
        {
            // A null callback is allowed, because Close invokes it with a null check.
            m_Finished = onFinished;
            gameObject.SetActive(true);
            Root.RegisterMapping();
            Root.SelectFirst();
        }

        public void Close()
        {
            gameObject.SetActive(false);
            Root.UnregisterMapping();
            m_Finished?.Invoke();
        }

        protected override void OnUpdate()
        {
          
        }

        private void OnWakeupButtonPressed(CustomSelectable a)
        {
            Player.States.AuthWakeUp();
            Close();
        }

        protected override void WasSelected(CustomSelectable s)
        {
           
        }
    }
}
