/*
 * Shows a tabbed menu over the game and blurs the main camera while it is open. Start gives every
 * child tab controller to both the header and the tab switcher, then hides the object until Open
 * is called. OnEnable and OnDisable connect the header to the switcher's tab-change event only
 * while the menu is visible. OnInit passes the player context on to each nested PlayerUIBehaviour.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System.Linq;

namespace BrandNewUI
{
    public class BrandNewUI : PlayerUIBehaviour
    {
        public static readonly TabType Shelter = new TabType("Shelter");
        public static readonly TabType Workshop = new TabType("Workshop");
        public static readonly TabType Equipment = new TabType("Equipment");
        public static readonly TabType Map = new TabType("Map");

        public bool IsOpen { get; private set; }

        [SerializeField]
        private BrandNewUIHeader _header;

        [SerializeField]
        private TabSwitcher _tabSwitcher;
        public TabSwitcher TabSwitcher => _tabSwitcher;

        private Camera _mainCamera;

        private void Start()
        {
            _mainCamera = Camera.main;

            // The true argument includes inactive children, so tabs on disabled objects are still
            // found.
            var tabs = GetComponentsInChildren<TabAbstractController>(true);

            _header.Init(tabs);
            _tabSwitcher.Init(tabs);

            // Hiding here also runs OnDisable, so the header stays unsubscribed until Open
            // activates the menu again.
            gameObject.SetActive(false);
        }

        public void Open(TabType tabType)
        {
            if (IsOpen)
                return;

            // Activating first runs OnEnable, so the header already listens to TabChanged when
            // SelectTab runs.
            gameObject.SetActive(true);

            _tabSwitcher.SelectTab(tabType);

            _mainCamera.GetComponent<BlurOptimized>().enabled = true;
            IsOpen = true;
        }

        public void Close()
        {
            if (!IsOpen)
                return;

            gameObject.SetActive(false);
            _mainCamera.GetComponent<BlurOptimized>().enabled = false;
            IsOpen = false;
        }

        private void OnEnable()
        {
            _tabSwitcher.TabChanged += _header.OnTabChanged;
        }

        private void OnDisable()
        {
            _tabSwitcher.TabChanged -= _header.OnTabChanged;
        }

        protected override void OnInit()
        {
            // GetComponentsInChildren also returns components on this object, this one included,
            // so it is filtered out.
            foreach (var behaviour in GetComponentsInChildren<PlayerUIBehaviour>(true).Where(c => c != this))
            {
                behaviour.Init(Player, MappingController, Locator, PlayerUIRoot);
            }
        }

        protected override void OnUninit()
        {
        }

        protected override void OnUpdate()
        {

        }

        private void PlayerEnterBuilding(Building b)
        {
            // The building's Id is converted through TabType's explicit cast and used as the tab
            // to open.
            Open((TabType)b.Id);
        }

        private void PlayerExitBuilding(Building a)
        {
            Close();
        }
    }
}
