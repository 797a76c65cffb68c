/*
 * A server-search tab: the player types a name, and Find, accept or a periodic timer asks the menu
 * manager for the worldwide lobby list. Only lobbies whose name equals the text, ignoring case,
 * are kept, and the rows are rebuilt with one per match. Selecting a row stores its match as
 * SelectedServer and scrolls it into view; submitting a row calls ServerWasSubmited. Enabling
 * empties the field and registers right-stick scrolling, and disabling unregisters it and destroys
 * the rows. Init must run before Update, which drives the updater Init builds.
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
    public class FindServer : ServerTab
    {
        [SerializeField]
        private Text m_NoServersText;
        [SerializeField]
        private ServerLine m_ServerLinePrefab;
        [SerializeField]
        private RectTransform m_ServerLineContainer;
        [SerializeField]
        private EditableSelectable m_EditSelectable;
        [SerializeField]
        private OutlineSelectable m_FindButton;
        [SerializeField]
        private ScrollToSelection m_ScrollToSelection;

        /// <summary>
        /// Rows now on screen; each has OnLineSelected and OnLineSubmited attached, which
        /// ClearLines detaches before destroying it.
        /// </summary>
        private List<ServerLine> m_Lines = new List<ServerLine>();
        private MappingSet m_ScrollMappings;
        private PeriodicUpdater m_Updater;

        public override string Title
        {
            get { return "MainMenu:Multiplayer:FindServer".T(); }
        }

        public override void Init(MappingController controller, MainMenuManager manager)
        {
            base.Init(controller, manager);

            m_EditSelectable.Init(MappingController);

            m_NoServersText.text = "MainMenu:Multiplayer:FindServer:Before".T();

            m_FindButton.Submited += OnFindSubmited;
            m_EditSelectable.Accepted += OnEditAccepted;
            m_EditSelectable.InputValueChanged += OnInputValueChanged;

            // Registered in OnEnable and unregistered in OnDisable, so the stick scrolls only the
            // shown tab.
            m_ScrollMappings = new MappingSet("FindServer_Scroll",
                    new Dictionary<InputAction, Action<InputKeyActionType>>
                    {
                        {InputAction.RightStickUp, OnScrollUp},
                        {InputAction.RightStickDown, OnScrollDown},
                    });

            // Repeats the search with whatever text the field holds, using 5 as PeriodicUpdater's
            // period, for as long as Update calls it.
            m_Updater = new PeriodicUpdater(() => FindServers(m_EditSelectable.Text), 5);
        }

        void OnEnable()
        {
            m_EditSelectable.Text = string.Empty;
            // Called directly so the Find button starts disabled for the emptied field, whatever
            // the setter raises.
            OnInputValueChanged(m_EditSelectable.Text);
            MappingController?.RegisterMapping(m_ScrollMappings);
        }

        void OnDisable()
        {
            MappingController?.UnregisterMapping(m_ScrollMappings);
            ClearLines();
        }

        void OnDestroy()
        {
            m_FindButton.Submited -= OnFindSubmited;
            m_EditSelectable.Accepted -= OnEditAccepted;
        }

        private void FindServers(string filter)
        {
            // An empty filter never reaches the manager, so the timer makes no lookups until a
            // name is typed.
            if (string.IsNullOrEmpty(filter)) return;
            MainMenuManager.ListMatches(delegate (bool success, IEnumerable<IMatchInfoSnapshot> matches)
            {
                // The picked server, listed again, is picked again below; its line gets the focus back
                // if a line had it.
                var picked = SelectedServer as SteamMatchInfoSnapshot;
                // Both are read before ClearLines, which nulls SelectedServer and destroys the
                // rows they come from.
                var focused = m_Lines.Exists(l => l.Selectable.IsSelected);
                ClearLines();

                // A failed lookup still leaves the list empty and the pick cleared, while the
                // no-servers text keeps its last state.
                if (!success) return;

                // The reply can arrive after the tab is hidden; no rows are built then.
                if (!gameObject.activeInHierarchy) return;

                // Whole-name match in the current culture, ignoring case: a filter of "arena"
                // keeps "Arena" but drops "Arena 2".
                var sss = matches.Where(m => string.Equals(m.Name, filter, StringComparison.CurrentCultureIgnoreCase));

                foreach (var match in sss)
                {
                    var line = Instantiate(m_ServerLinePrefab, m_ServerLineContainer);
                    line.Init(match);

                    line.Selectable.Selected += OnLineSelected;
                    line.Selectable.Submited += OnLineSubmited;

                    m_Lines.Add(line);
                    PickAgain(line, picked, focused);
                }

                m_NoServersText.gameObject.SetActive(m_Lines.Count == 0);
            }, ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
        }

        private void OnLineSubmited(CustomSelectable selectable)
        {
            ServerWasSubmited();
        }

        private void OnLineSelected(CustomSelectable selectable)
        {
            // Relies on the Selectable sitting on the ServerLine's own GameObject, as in the rows
            // built above.
            SelectedServer = selectable.GetComponent<ServerLine>().MatchInfo;
            m_ScrollToSelection.ScrollToCurrentSelectable();
        }

        private void ClearLines()
        {
            SelectedServer = null;
            foreach (var line in m_Lines)
            {
                line.Selectable.Selected -= OnLineSelected;
                line.Selectable.Submited -= OnLineSubmited;
                Destroy(line.gameObject);
            }
            m_Lines.Clear();
        }

        private void OnInputValueChanged(string serverName)
        {
            // Enabled only for a non-empty name, which OnEditAccepted checks before searching.
            m_FindButton.Interactable = serverName.Length > 0;
        }

        private void OnEditAccepted()
        {
            if (m_FindButton.Interactable)
                FindServers(m_EditSelectable.Text);
        }

        private void OnFindSubmited(CustomSelectable a)
        {
            FindServers(m_EditSelectable.Text);
        }

        private void OnScrollUp(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Hold) return;
            // The step scales with the scrollbar size. With a 0.02 s frame and a bar size of 0.2,
            // each held frame adds 0.02*5*0.2 = 0.02. The result is capped at 1, the top of the
            // list.
            var delta = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
            var result = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition + delta;
            if (result > 1) result = 1;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = result;
        }

        private void OnScrollDown(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Hold) return;
            var delta = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
            var result = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition - delta;
            if (result < 0) result = 0;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = result;
        }

        void Update()
        {
            m_Updater.Update();
        }
    }
}
