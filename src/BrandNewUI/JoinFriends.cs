/*
 * Lists lobbies from the menu manager's friends query in a scrollable tab, rebuilding all rows
 * each time the periodic updater fires Refresh. Every match becomes a row; selecting one stores
 * its match info as SelectedServer and scrolls it into view, and submitting it calls
 * ServerWasSubmited. OnEnable registers right-stick scrolling, and OnDisable unregisters it, ends
 * the search and destroys the rows.
 */
using System;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class JoinFriends : ServerTab
    {
        [SerializeField]
        private Text m_NoServersText;
        [SerializeField]
        private ServerLine m_ServerLinePrefab;
        [SerializeField]
        private RectTransform m_ServerLineContainer;
        /// <summary>
        /// Passed once to PeriodicUpdater in Init; later changes don't reach the running updater.
        /// </summary>
        [SerializeField, Range(1, 180)]
        private float m_AutoRefreshRate = 5;
        [SerializeField]
        private ScrollToSelection m_ScrollToSelection;

        private List<ServerLine> m_Lines = new List<ServerLine>();

        private PeriodicUpdater m_Updater;

        private MappingSet m_ScrollMappings;

        public override string Title
        {
            get { return "MainMenu:StartGame:FriendsServer".T(); }
        }

        public override void Init(MappingController controller, MainMenuManager manager)
        {
            base.Init(controller, manager);

            m_Updater = new PeriodicUpdater(Refresh, m_AutoRefreshRate);
            m_NoServersText.text = "MainMenu:Multiplayer:RecentServers:Nothing".T();

            m_ScrollMappings = new MappingSet("JoinFriends_Scroll",
                    new Dictionary<InputAction, Action<InputKeyActionType>>
                    {
                        {InputAction.RightStickUp, OnScrollUp},
                        {InputAction.RightStickDown, OnScrollDown},
                    });
        }

        protected void OnEnable()
        {
            // Hidden until the first reply shows whether there are any friends' lobbies.
            m_NoServersText.gameObject.SetActive(false);
            // The stick scrolls this tab's list only while it is shown; OnEnable can run before Init.
            MappingController?.RegisterMapping(m_ScrollMappings);
        }

        private void Update()
        {
            // Null until Init has run, so frames before it skip refreshing.
            if (m_Updater != null)
                m_Updater.Update();
        }

        protected void OnDisable()
        {
            MappingController?.UnregisterMapping(m_ScrollMappings);
            ClearLines();
            // The hidden tab's lines are gone, so its pick is dropped and no other tab joins it.
            SelectedServer = null;
        }

        private void Refresh()
        {
            MainMenuManager.ListFriendsMatches(delegate (bool success, IEnumerable<IMatchInfoSnapshot> matches)
            {
                // Every refresh rebuilds the list; the line that had the focus is selected again
                // below, as the line of the same lobby.
                var focused = m_Lines.Find(l => l.Selectable.IsSelected)?.MatchInfo as SteamMatchInfoSnapshot;
                // Runs after the focused lobby is read, since it destroys the rows that lobby is
                // read from; ClearFriendsSearch runs here on every refresh.
                ClearLines();

                if (!success) return;

                // A reply that arrives after the tab was hidden builds no rows.
                if (!gameObject.activeInHierarchy) return;

                // No filtering: every returned lobby gets a row, in the order given.
                foreach (var match in matches)
                {
                    var line = Instantiate(m_ServerLinePrefab, m_ServerLineContainer);
                    line.Init(match);

                    line.Selectable.Selected += OnLineSelected;
                    line.Selectable.Submited += OnLineSubmited;

                    m_Lines.Add(line);
                    // Unlike the other tabs, the flag is always true and the lobby passed is the
                    // focused row's, not SelectedServer.
                    PickAgain(line, focused, true);
                }

                m_NoServersText.gameObject.SetActive(m_Lines.Count == 0);
            });
        }

        private void OnLineSubmited(CustomSelectable selectable)
        {
            ServerWasSubmited();
        }

        private void OnLineSelected(CustomSelectable selectable)
        {
            // Relies on the Selectable being on the ServerLine's GameObject, as in each row built
            // by Refresh.
            SelectedServer = selectable.GetComponent<ServerLine>().MatchInfo;
            m_ScrollToSelection.ScrollToCurrentSelectable();
        }

        private void ClearLines()
        {
            MainMenuManager.ClearFriendsSearch();
            // SelectedServer is kept here, so a refresh, which lists the same servers again, leaves
            // the pick joinable; OnDisable drops it.
            foreach (var line in m_Lines)
            {
                line.Selectable.Selected -= OnLineSelected;
                line.Selectable.Submited -= OnLineSubmited;
                Destroy(line.gameObject);
            }
            m_Lines.Clear();
        }

        private void OnScrollUp(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Hold) return;
            // With a 0.02 s frame and a bar size of 0.5, one held frame adds 0.02*5*0.5 = 0.05.
            // verticalNormalizedPosition 1 is the top, so the sum is capped there.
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
            // Clamped at 0, the bottom of the list.
            if (result < 0) result = 0;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = result;
        }
    }
}
