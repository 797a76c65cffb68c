/*
 * Lets the player pick a game-mode filter and a friendly-fire filter, then joins a random matching
 * lobby whose password is empty. Each filter has three buttons and three check marks, which the
 * SelectedGameMode and SelectedFF setters keep in sync; both filters reset to Any whenever the
 * screen is enabled. Joining lists matches asynchronously and filters them by the current
 * selections inside the callback. It then either switches to the LoadingFail state or joins one
 * match, entering the Lobby state from the join callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using Transport;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class QuickJoin : MainMenuUIBehaviour
    {
        private enum Region
        {
            Any,
			NA,
            EU,
            Asia
        }

        private enum GM
        {
            Any,
            Easy,
            Normal,
        }

        private enum FF
        {
            Any,
            On,
            Off
        }

		[Header("Game Mode")]
        [SerializeField] private CustomSelectable m_AnyGMButton;
        [SerializeField] private CustomSelectable m_EasyGMButton;
        [SerializeField] private CustomSelectable m_NormalGMButton;
        [SerializeField] private Image m_AnyGMSelectedMark;
        [SerializeField] private Image m_EasyGMSelectedMark;
        [SerializeField] private Image m_NormalGMSelectedMark;

        [Header("Friendly Fire")]
        [SerializeField] private CustomSelectable m_AnyFFButton;
        [SerializeField] private CustomSelectable m_OnFFButton;
        [SerializeField] private CustomSelectable m_OffFFButton;
        [SerializeField] private Image m_AnyFFSelectedMark;
        [SerializeField] private Image m_OnFFSelectedMark;
        [SerializeField] private Image m_OffFFSelectedMark;

		[Header("Main References")]
        [SerializeField] private KeyHint m_BackHint;
        [SerializeField] private CustomSelectable m_JoinButton;

        private GM m_SelectedGameMode;
        private FF m_SelectedFF;

        /// <summary>
        /// Setting the value clears all three marks and then enables the one matching the new mode,
        /// so only one mark shows. Assigning the same value again just redraws.
        /// </summary>
        private GM SelectedGameMode
        {
            get { return m_SelectedGameMode; }
            set
            {
                m_SelectedGameMode = value;
                m_AnyGMSelectedMark.enabled = false;
                m_EasyGMSelectedMark.enabled = false;
                m_NormalGMSelectedMark.enabled = false;

                switch (m_SelectedGameMode)
                {
                    case GM.Any:
                        m_AnyGMSelectedMark.enabled = true;
                        break;
                    case GM.Easy:
                        m_EasyGMSelectedMark.enabled = true;
                        break;
                    case GM.Normal:
                        m_NormalGMSelectedMark.enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Same scheme as SelectedGameMode, applied to the friendly-fire marks.
        /// </summary>
        private FF SelectedFF
        {
            get { return m_SelectedFF; }
            set
            {
                m_SelectedFF = value;
                m_AnyFFSelectedMark.enabled = false;
                m_OnFFSelectedMark.enabled = false;
                m_OffFFSelectedMark.enabled = false;

                switch (m_SelectedFF)
                {
                    case FF.Any:
                        m_AnyFFSelectedMark.enabled = true;
                        break;
                    case FF.On:
                        m_OnFFSelectedMark.enabled = true;
                        break;
                    case FF.Off:
                        m_OffFFSelectedMark.enabled = true;
                        break;
                }
            }
        }

        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);
            m_BackHint.Init(Root.MappingController);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            m_AnyGMButton.Submited += OnAnyGMSubmited;
            m_EasyGMButton.Submited += OnEasyGMSubmited;
            m_NormalGMButton.Submited += OnNormalGMSubmited;
            m_AnyFFButton.Submited += OnAnyFFSubmited;
            m_OnFFButton.Submited += OnOnFFSubmited;
            m_OffFFButton.Submited += OnOffFFSubmited;
            m_JoinButton.Submited += OnJoinGameSubmitted;

            // Filters return to Any on each visit, and assigning them also refreshes the marks.
            SelectedGameMode = GM.Any;
            SelectedFF       = FF.Any;
        }

        protected override void OnDisable()
        { 
            base.OnDisable();

            m_AnyGMButton.Submited   -= OnAnyGMSubmited;
            m_EasyGMButton.Submited  -= OnEasyGMSubmited;
            m_NormalGMButton.Submited -= OnNormalGMSubmited;
            m_AnyFFButton.Submited   -= OnAnyFFSubmited;
            m_OnFFButton.Submited    -= OnOnFFSubmited;
            m_OffFFButton.Submited   -= OnOffFFSubmited;
            m_JoinButton.Submited    -= OnJoinGameSubmitted;
        }

        private void OnAnyGMSubmited(CustomSelectable a)
        {
            SelectedGameMode = GM.Any;
        }

        private void OnEasyGMSubmited(CustomSelectable a)
        {
            SelectedGameMode = GM.Easy;
        }

        private void OnNormalGMSubmited(CustomSelectable a)
        {
            SelectedGameMode = GM.Normal;
        }

        private void OnAnyFFSubmited(CustomSelectable a)
        {
            SelectedFF = FF.Any;
        }

        private void OnOnFFSubmited(CustomSelectable a)
        {
            SelectedFF = FF.On;
        }

        private void OnOffFFSubmited(CustomSelectable a)
        {
            SelectedFF = FF.Off;
        }

        private void OnJoinGameSubmitted(CustomSelectable a)
        {
            JoinGame();
        }

        private void JoinGame()
        {
            // The loading screen stays up until the match list arrives. The callback closes it on
            // both the failure and the success path.
            MainMenuManager.ShowLoading();
            MainMenuManager.Loading.SetText("Searching for Game...");
            MainMenuManager.ListMatches(
                (bool success, IEnumerable<IMatchInfoSnapshot> matches) =>
                    {
                        // A failed listing closes the loading screen and switches to LoadingFail
                        // without filtering.
                        if(!success)
                        {
                            MainMenuManager.CancelLoading();
                            ChangeStateAction(MenuStateCode.LoadingFail);
                            return;
                        }

                        // The filters are lazy LINQ stages chained on one sequence and run only at
                        // ToList below. A null password is dropped too, because it does not equal
                        // string.Empty.
                        var notPassworded = matches.Where(m => m.Password == string.Empty);
                        if (SelectedFF != FF.Any)
                            notPassworded = notPassworded.Where(m => SelectedFF == FF.On == m.FriendlyFire);

                        if (SelectedGameMode != GM.Any)
                        {
                            GameMode mode;
                            // Maps the menu choice to the game's GameMode. The default arm would
                            // be reached only for Any, which the enclosing check excludes.
                            switch (SelectedGameMode)
                            {
                                case GM.Easy:
                                    mode = GameMode.EZ;
                                    break;
                                case GM.Normal:
                                    mode = GameMode.Norm;
                                    break;
                                default:
                                    mode = GameMode.EZ;
                                    break;
                            }
                            // The lambda captures mode, which is not changed afterwards, so every
                            // match is compared against the chosen value.
                            notPassworded = notPassworded.Where(m => mode == m.GameMode);
                        }

                        // All the filters run here, in one pass over the matches.
                        List<IMatchInfoSnapshot> details = notPassworded.ToList();

                        // Runs only when listing succeeded; on failure the callback cancels the
                        // loading screen above and returns early.
                        MainMenuManager.CancelLoading();
                        // No match survived the filters, so the LoadingFail state is shown instead
                        // of joining.
                        if (details.Count == 0)
                        {
                            ChangeStateAction(MenuStateCode.LoadingFail);
                            MainMenuManager.Loading.SetText("Game Can’t Be Found.");
                            return;
                        }

                        // Range with int arguments excludes the upper bound: with 4 matches, index
                        // is 0 to 3, each equally likely.
                        int index = UnityEngine.Random.Range(0, details.Count);
                        // The Lobby state is entered from the callback passed to JoinLobby, not
                        // right after this call.
                        MainMenuManager.JoinLobby(details[index],
                            () => ChangeStateAction(MenuStateCode.Lobby));
                    },
                ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault);
        }
    }
}
