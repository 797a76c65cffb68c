/*
 * Creates one selector per tab and, on each tab change, highlights the matching selector and shows
 * the previous, current and next tab titles. Init must run before tab changes arrive, or no
 * selector matches and the events are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class BrandNewUIHeader : MonoBehaviour
    {
        [SerializeField]
        private Text _previewTabTitle;
        [SerializeField]
        private Text _currentTabTitle;
        [SerializeField]
        private Text _nextTabTitle;

        [SerializeField]
        private Transform _tabsContainer;
        [SerializeField]
        private GameObject _tabSelectorPrefab;

        private List<TabSelector> _tabSelectors = new List<TabSelector>();

        public void OnTabChanged(TabChangedArgs args)
        {
            // Matching is by TabType.ID. With no match the event is dropped and the titles keep
            // their old text.
            var tabSelector = _tabSelectors.FirstOrDefault(s => s.TabType.ID == args.CurrentTab.TabType.ID);
            if (tabSelector == null)
            {
                return;
            }

            // Turning every selector off first leaves only the first match active.
            foreach (var t in _tabSelectors)
            {
                t.SetActive(false);
            }

            tabSelector.SetActive(true);

            _previewTabTitle.text = args.PreviousTab.Name;
            _currentTabTitle.text = args.CurrentTab.Name;
            _nextTabTitle.text = args.NextTab.Name;
        }

        public void Init(IEnumerable<TabAbstractController> tabs)
        {
            foreach (var controller in tabs)
            {
                // Each call appends new selectors, so calling Init twice would show every tab
                // twice.
                var selector = Instantiate(_tabSelectorPrefab, _tabsContainer).GetComponent<TabSelector>();
                selector.Init(controller.TabType);
                _tabSelectors.Add(selector);
            }
        }
    }
}
