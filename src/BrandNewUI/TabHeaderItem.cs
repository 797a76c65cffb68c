/*
 * One clickable tab label. It shows its controller's localized name, updates that text when the
 * language changes, shows an indicator when its tab is active, and reports selection through
 * TabSelected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class TabHeaderItem : MonoBehaviour
    {
        [SerializeField] private GameObject activeIndicator;
        [SerializeField] private Text labelText;
        private ITabController controller;
        public Action<TabType> TabSelected = a => { };

        public void Init(ITabController controller)
        {
            this.controller = controller;
            // The handler is added once per Init and removed only in OnDestroy. Calling Init again
            // on the same item adds another subscription.
            LocalizationSystem.GetInstance().LanguageChangedEvent += UpdateLabelText;
            UpdateLabelText();
        }

        private void OnDestroy()
        {
            LocalizationSystem.GetInstance().LanguageChangedEvent -= UpdateLabelText;
        }

        private void UpdateLabelText()
        {
            labelText.text = controller.Name.ToUpper();
        }

        public void OnTabActive(TabType type)
        {
            activeIndicator.SetActive(type == controller.TabType);
        }

        /// <summary>
        /// Sends the controller's type to TabSelected. TabHeader connects this to
        /// TabSwitcher.SelectTab.
        /// </summary>
        public void Select()
        {
            TabSelected.Invoke(controller.TabType);
        }
    }
}
