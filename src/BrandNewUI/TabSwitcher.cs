/*
 * Holds a list of tabs and cycles through it: only the selected tab is shown, and the tabs before
 * and after it, wrapping at the ends, are found for previous and next navigation. Every successful
 * selection raises TabChanged with those three tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
    public class TabChangedArgs
    {
        public readonly ITabController PreviousTab;
        public readonly ITabController CurrentTab;
        public readonly ITabController NextTab;

        public TabChangedArgs(ITabController prev, ITabController curr, ITabController next)
        {
            PreviousTab = prev;
            CurrentTab = curr;
            NextTab = next;
        }
    }

    public class TabType
    {
        public static readonly TabType Equipment = new TabType("Equipment");
        public static readonly TabType Map = new TabType("Map");

        public readonly string ID;

        public TabType(string id)
        {
            ID = id;
        }
        
        /// <summary>
        /// Lets a string be used wherever a TabType is expected. Each conversion creates a new
        /// instance, so tabs are matched by ID rather than by instance.
        /// </summary>
        public static implicit operator TabType(string s) {
    		return new TabType(s);
    	}
    }

    public class TabSwitcher : MonoBehaviour
    {
        public List<ITabController> Tabs { get; private set; }
        public ITabController CurrentTab { get; private set; }

        public event Action<TabChangedArgs> TabChanged = a => { };

        private int _prevIndex, _currIndex, _nextIndex;

        public void Init(IEnumerable<ITabController> tabs)
        {
            // The sequence is copied to a list, and it needs at least one tab because the first
            // one is selected right away.
            Tabs = tabs.ToList();
            SelectTab(Tabs.FirstOrDefault().TabType);
        }

        public void SelectPreviousTab()
        {
            SelectTab(Tabs[_prevIndex].TabType);
        }

        public void SelectNextTab()
        {
            SelectTab(Tabs[_nextIndex].TabType);
        }

        public void SelectTab(TabType tabType)
        {
            // A null type or an ID matching no tab leaves the selection, visibility and indices
            // unchanged and raises no event.
            if (tabType == null)
            {
                return;
            }

            var tab = Tabs.FirstOrDefault(t => tabType.ID == t.TabType.ID);

            if (tab == null)
                return;

            CurrentTab = tab;

            // Hides every tab, then shows the chosen one, so exactly one tab is visible even if
            // several were on before.
            foreach (var t in Tabs)
            {
                t.SetActive(false);
            }

            CurrentTab.SetActive(true);

            _currIndex = Tabs.IndexOf(CurrentTab);
            // Indices wrap around. With three tabs and the first selected, previous is 2 and next
            // is 1. With one tab, all three indices are 0.
            _prevIndex = _currIndex - 1 < 0 ? Tabs.Count - 1 : _currIndex - 1;
            _nextIndex = _currIndex + 1 >= Tabs.Count ? 0 : _currIndex + 1;

            var prev = Tabs[_prevIndex];
            var next = Tabs[_nextIndex];

            var args = new TabChangedArgs(prev, CurrentTab, next);
            TabChanged.Invoke(args);
        }
    }
}
