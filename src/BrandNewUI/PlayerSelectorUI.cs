/*
 * Shows the selected character's name, description and stats, and offers start and back buttons.
 * The panel stays hidden until the selection controller raises Initialized. That subscription
 * lasts from Awake to OnDestroy, so it still works while the panel is hidden. The view events are
 * handled only while the panel is active, so hiding it on submit, start or back also stops view
 * updates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    [DisallowMultipleComponent]
    public class PlayerSelectorUI : MonoBehaviour
    {
        [SerializeField]
        private Text m_PlayerNameText;
        [SerializeField]
        private Text m_PlayerDescText;
        [SerializeField]
        private Text m_PlayerStatsText;
        [SerializeField]
        private Button m_StartButton;

        [SerializeField]
        private PlayerSelectionController m_Controller;

        private void UnselctPlayerIndex()
        {
            // Clears the panel and disables start, so nothing can be started without a selection.
            m_StartButton.interactable = false;
            m_PlayerNameText.text = string.Empty;
            m_PlayerDescText.text = string.Empty;
            m_PlayerStatsText.text = string.Empty;
        }

        private void Awake()
        {
            // Subscribing before hiding keeps the panel able to reappear, because OnDestroy is the
            // only place this is removed.
            m_Controller.Initialized += OnControllerInitialized;
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            m_Controller.Initialized -= OnControllerInitialized;
        }

        private void OnControllerInitialized()
        {
            gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            m_Controller.ViewSubmitted += OnPlayerSubmitted;
            m_Controller.ViewUpdated += OnPlayerViewUpdated;
            // Each time the panel appears, the previous character's text is cleared until the
            // controller sends a new view.
            UnselctPlayerIndex();
        }

        private void OnDisable()
        {
            m_Controller.ViewSubmitted -= OnPlayerSubmitted;
            m_Controller.ViewUpdated -= OnPlayerViewUpdated;
        }

        private void OnPlayerViewUpdated(PlayerCharacter p)
        {
            if (p == PlayerCharacter.None)
            {
                UnselctPlayerIndex();
                return;
            }

            var playerString = p.ToString();
            // For a value named N, the keys passed through T() are Character:N, Character:N_Desc
            // and Character:N_Stats. Only the name is upper-cased.
            m_PlayerNameText.text = ("Character:" + playerString).T().ToUpper();
            m_PlayerDescText.text = ("Character:" + playerString + "_Desc").T();
            m_PlayerStatsText.text = ("Character:" + playerString + "_Stats").T();
            // Start becomes usable only if the controller reports a selected player, so viewing a
            // character can leave it disabled.
            m_StartButton.interactable = m_Controller.HasSelectedPlayer();
        }

        private void OnPlayerSubmitted(PlayerCharacter obj)
        {
            gameObject.SetActive(false);
        }


        public void StartButtonPressed()
        {
            // Hiding before StartGame removes the view-event handlers first, so updates raised
            // during the start do not reach this panel.
            gameObject.SetActive(false);
            m_Controller.StartGame();
        }

        public void BackButtonPressed()
        {
            gameObject.SetActive(false);
            // Hiding before LeaveGame likewise removes the view-event handlers before the
            // controller acts.
            m_Controller.LeaveGame();
        }
    }
}
