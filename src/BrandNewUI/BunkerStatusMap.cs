/*
 * Draws a bunker floor plan for a generator terminal and fades it in or out. The map reads the
 * generator's per-room terminal states. Each room's floor colour, icon and door sprites switch
 * between an open look and a closed look. RefreshMapView needs SetGenerator to have been called
 * first and does nothing without it. Activate runs a single fade coroutine at a time on the shared
 * CanvasGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class BunkerStatusMap : MonoBehaviour
    {
        [Serializable]
        private class BunkerRoomMap
        {
            public Image Floor;
            public Image Icon;
            public List<Image> Doors = new List<Image>();
        }

        [Header("Data")]
        [SerializeField] private Color m_OpenColor;
        [SerializeField] private Color m_CloseColor;
        [SerializeField] private Sprite m_OpenIcon;
        [SerializeField] private Sprite m_CloseIcon;
        [SerializeField] private Sprite m_OpenDoor;
        [SerializeField] private Sprite m_CloseDoor;

        [Header("References")]
        [SerializeField] private CanvasGroup m_CanvasGroup;

        [SerializeField] private BunkerRoomMap m_GreenHouse;
        [SerializeField] private BunkerRoomMap m_Transit;
        [SerializeField] private BunkerRoomMap m_Fitness;
        [SerializeField] private BunkerRoomMap m_Recreation;
        [SerializeField] private BunkerRoomMap m_Cafeteria;
        [SerializeField] private BunkerRoomMap m_Administration;

        /// <summary>
        /// Has no room entry of its own and follows the cafeteria state.
        /// </summary>
        [SerializeField] private Image m_StorageFloor;

        private Hub.HubMainGeneratorTerminal m_MainGenerator;
        private Coroutine m_ShowCoroutine;

        public void SetGenerator(Hub.HubMainGeneratorTerminal generator)
        {
            m_MainGenerator = generator;
        }

        public void Activate(bool activate, bool force = false)
        {
            // Stops any fade already running, so two coroutines never fight over the alpha.
            if (m_ShowCoroutine != null)
            {
                StopCoroutine(m_ShowCoroutine);
                m_ShowCoroutine = null;
            }

            // At 0.5 alpha per second, a full fade from 0 to 1 takes two seconds.
            m_ShowCoroutine = StartCoroutine(Show(m_CanvasGroup, activate ? 1 : 0, 0.5f, force));
        }

        public void RefreshMapView()
        {
            if (m_MainGenerator == null) return;

            // A room gets the open look when its terminal state equals TerminalState.NonActive,
            // and the closed look otherwise.
            RefreshRoomView(m_GreenHouse, m_MainGenerator.GreenHouse.State == TerminalState.NonActive);
            RefreshRoomView(m_Transit, m_MainGenerator.Transit.State == TerminalState.NonActive);
            RefreshRoomView(m_Fitness, m_MainGenerator.Fitness.State == TerminalState.NonActive);
            RefreshRoomView(m_Recreation, m_MainGenerator.Recreation.State == TerminalState.NonActive);
            RefreshRoomView(m_Administration, m_MainGenerator.Administration.State == TerminalState.NonActive);

            RefreshCafeteria(m_Cafeteria, m_StorageFloor, m_MainGenerator.Cafeteria.State == TerminalState.NonActive);
        }

        private void RefreshRoomView(BunkerRoomMap room, bool isActive)
        {
            room.Floor.color = isActive ? m_OpenColor : m_CloseColor;
            room.Icon.sprite = isActive ? m_OpenIcon : m_CloseIcon;

            foreach (Image d in room.Doors)
                d.sprite = isActive ? m_OpenDoor : m_CloseDoor;
        }

        private void RefreshCafeteria(BunkerRoomMap cafe, Image storageFloor, bool isActive)
        {
            RefreshRoomView(cafe, isActive);

            storageFloor.color = isActive ? m_OpenColor : m_CloseColor;
        }

        private IEnumerator Show(CanvasGroup canvas, float to, float speed, bool force)
        {
            // Forcing sets the alpha to the target right away, so the loop below is skipped.
            if (force)
                canvas.alpha = to;

            // MoveTowards clamps to the target, so the alpha ends up exactly equal to it and the
            // loop stops. It uses unscaled time, so the fade still moves when the time scale is 0.
            while (canvas.alpha != to)
            {
                canvas.alpha = Mathf.MoveTowards(canvas.alpha, to, Time.unscaledDeltaTime * speed);
                yield return null;
            }

            // Clears the handle so Activate does not stop a coroutine that has already finished.
            m_ShowCoroutine = null;
        }
    }
}
