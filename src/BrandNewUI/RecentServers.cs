/*
 * Shows the servers the menu manager reports as recently played, rebuilding the whole list each
 * time the periodic updater fires Refresh. A successful reply becomes one row per match. Selecting
 * a row stores its match as SelectedServer and scrolls to it, and submitting it calls
 * ServerWasSubmited. ClearLines runs at every refresh and on disable. The right-stick scroll
 * mapping is registered only while the tab is enabled.
 */
using System;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class RecentServers : ServerTab
    {
        [SerializeField]
        private Text m_NoServersText;
        [SerializeField]
        private ServerLine m_ServerLinePrefab;
        [SerializeField]
        private RectTransform m_ServerLineContainer;
        /// <summary>
        /// Read once in Init to build the updater; later changes don't reach it.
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
            get { return "MainMenu:Multiplayer:RecentServers".T(); }
        }

        public override void Init(MappingController controller, MainMenuManager manager)
        {
            base.Init(controller, manager);

            // Update skips while this is null, so nothing refreshes before Init.
            m_Updater = new PeriodicUpdater(Refresh, m_AutoRefreshRate);
            m_NoServersText.text = "MainMenu:Multiplayer:RecentServers:Nothing".T();

            m_ScrollMappings = new MappingSet("ControlsOptions_Scroll",
                    new Dictionary<InputAction, Action<InputKeyActionType>>
                    {
                        {InputAction.RightStickUp, OnScrollUp},
                        {InputAction.RightStickDown, OnScrollDown},
                    });
        }

        private void OnEnable()
        {
            // Hidden until a reply shows whether any recent servers exist.
            m_NoServersText.gameObject.SetActive(false);
            // The stick scrolls this tab's list only while it is shown; OnEnable can run before Init.
            MappingController?.RegisterMapping(m_ScrollMappings);
        }

        private void Update()
        {
            if (m_Updater != null)
                m_Updater.Update();
        }

        private void OnDisable()
        {
            MappingController?.UnregisterMapping(m_ScrollMappings);
            ClearLines();
        }

        private void Refresh()
        {
            MainMenuManager.ListRecentsMatches(delegate (bool success, IEnumerable<IMatchInfoSnapshot> matches)
            {
                // The picked server, listed again, is picked again below; its line gets the focus back
                // if a line had it.
                var picked = SelectedServer as SteamMatchInfoSnapshot;
                // Read before ClearLines, which destroys these rows; the pick above is saved first
                // because ClearLines also nulls SelectedServer.
                var focused = m_Lines.Exists(l => l.Selectable.IsSelected);
                ClearLines();

                // On failure the list stays empty and the no-servers text keeps its state.
                if (!success) return;

                // A late reply for a hidden tab builds no rows.
                if (!gameObject.activeInHierarchy) return;

                // Every returned match gets a row, in reply order; no name filter applies.
                foreach (var match in matches)
                {
                    var line = Instantiate(m_ServerLinePrefab, m_ServerLineContainer);
                    line.Init(match);

                    line.Selectable.Selected += OnLineSelected;
                    line.Selectable.Submited += OnLineSubmited;

                    m_Lines.Add(line);
                    PickAgain(line, picked, focused);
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
            // The ServerLine is looked up on the Selectable's own GameObject, as built by Refresh.
            SelectedServer = selectable.GetComponent<ServerLine>().MatchInfo;
            m_ScrollToSelection.ScrollToCurrentSelectable();
        }

        private void ClearLines()
        {
            // Ends the recents search (the stored list of recent servers stays) along with the rows,
            // then resets the selection since its line is about to be destroyed.
            MainMenuManager.ClearRecents();
            SelectedServer = null;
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

            // With a bar size of 0.1 and a 0.02 s frame, each held frame adds 0.02*5*0.1 = 0.01. A
            // smaller bar, meaning a longer list, moves the normalized position less per frame.
            var delta = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
            var result = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition + delta;
            // 1 is the top of the list; the position never passes it.
            if (result > 1) result = 1;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = result;
        }

        private void OnScrollDown(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Hold) return;
            var delta = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
            var result = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition - delta;
            // 0 is the bottom; the position never goes below it.
            if (result < 0) result = 0;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = result;
        }
    }
}
