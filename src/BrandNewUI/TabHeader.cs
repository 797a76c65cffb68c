/*
 * Builds the row of tab header items for a TabSwitcher. It links each item's click to the switcher
 * and updates the active indicators whenever the tab changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    public class TabHeader : MonoBehaviour
    {
        [SerializeField] private TabHeaderItem tabPrefab;
        private TabSwitcher switcher;
        private List<TabHeaderItem> items = new List<TabHeaderItem>();

        /// <summary>
        /// The switcher must be initialized first, because UpdateActiveTab reads its CurrentTab
        /// right away and Tabs supplies the items.
        /// </summary>
        public void Init(TabSwitcher switcher)
        {
            this.switcher = switcher;
            foreach (ITabController tab in switcher.Tabs)
            {
                TabHeaderItem item = Instantiate(tabPrefab, transform);
                item.Init(tab);
                item.TabSelected += switcher.SelectTab;
                items.Add(item);
            }

            switcher.TabChanged += args => { UpdateActiveTab(); };
            UpdateActiveTab();
        }

        private void UpdateActiveTab()
        {
            foreach (TabHeaderItem item in items)
            {
                item.OnTabActive(switcher.CurrentTab.TabType);
            }
        }
    }
}
