/*
 * Lets Back and RightAction interrupt tinkering, but only while a custom tinkering is running. The
 * mappings are pushed onto the MappingController when tinkering starts and removed when it
 * finishes or when this behaviour is uninitialised.
 */
using System;
using System.Collections.Generic;

namespace BrandNewUI
{
    public class TinkeringUIController : PlayerUIBehaviour
    {
        private MappingSet m_CancelMappings;

        protected override void OnInit()
        {
            // Built once in OnInit, so the same instance is both registered and removed.
            m_CancelMappings = new MappingSet("TinkeringUIController_CancelMappings", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                {InputAction.Back, InterruptSearchingState},
                {InputAction.RightAction, InterruptSearchingState},
            });

            Player.TinkeringController.CustomTinkeringStarted += OnCustomTinkeringStarted;
            Player.TinkeringController.CustomTinkeringFinished += OnCustomTinkeringFinished;
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnUninit()
        {
            Player.TinkeringController.CustomTinkeringStarted -= OnCustomTinkeringStarted;
            Player.TinkeringController.CustomTinkeringFinished -= OnCustomTinkeringFinished;
            // Also removes the mappings in case tinkering is still running at uninit.
            MappingController.UnregisterMapping(m_CancelMappings);
        }

        private void OnCustomTinkeringStarted()
        {
            // Pushed on top, so these handlers take Back and RightAction away from earlier
            // mappings until they are removed.
            MappingController.RegisterMapping(m_CancelMappings);
        }

        private void OnCustomTinkeringFinished()
        {
            MappingController.UnregisterMapping(m_CancelMappings);
        }

        private void InterruptSearchingState(InputKeyActionType type)
        {
            // Only Down interrupts. The Hold and Up calls the MappingController sends for the same
            // press are ignored, so one press interrupts once.
            if (type != InputKeyActionType.Down)
            {
                return;
            }

            Player.TinkeringController.AuthInterruptTinkering();
        }
    }
}
