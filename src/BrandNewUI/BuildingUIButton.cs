/*
 * A toolbar button for one building ID, set in the inspector. Its Interactable state follows
 * whether the player can build that building, which needs both the building rules and the learned
 * "Build" skill, and whether no building process is running. The state is refreshed on enable, on
 * inventory slot changes and on building-state changes. Submitting tries to start building and
 * sends a tutorial click event.
 */
using UnityEngine;
using Random = UnityEngine.Random;


namespace BrandNewUI
{
    public class BuildingUIButton : SelectablePlayerUIBehaviour
    {
        [SerializeField]
        private string m_BuildingID;

        public string BuildingID
        {
            get { return m_BuildingID; }
        }

        private PlayerBuildings m_PlayerBuildings;
        private PlayerInventory m_PlayerInventory;
        

        /// <summary>
        /// OnEnable can run before OnInit; UpdateView returns until the button is initialized.
        /// </summary>
        private void OnEnable()
        {
            UpdateView();
        }

        protected override void OnInit()
        {
            base.OnInit();
            // Cached for CanBuild and TryStartBuild.
            m_PlayerBuildings = Player.Buildings;
            m_PlayerInventory = Player.Inventory;
            Player.Inventory.SlotChanged += SlotChanged;
            PlayerUIRoot.PlayerBuildingUI.BuildingStateActivateChanged += OnBuildingStateChanged;
            UpdateView();
        }

        private void OnDestroy()
        {
            // Unsubscribes only if OnInit ran and made the subscriptions.
            if (!Initialized)
                return;
            Player.Inventory.SlotChanged -= SlotChanged;
            PlayerUIRoot.PlayerBuildingUI.BuildingStateActivateChanged -= OnBuildingStateChanged;
        }

        public void TryStartBuild()
        {
            var can = CanBuild();
            // Greys the button out when a build attempt is refused.
            Interactable = can;
            if (!can)
                return;

            // Inside the transaction callback, the view is refreshed before entering the building
            // state.
            m_PlayerBuildings.TryTransactionWithSelfSimple(() =>
            {
                UpdateView();
                m_PlayerBuildings.AuthEnterToBuildingState(m_BuildingID);
            });
        }

        private void SlotChanged(int a)
        {
            UpdateView();
        }

        private void OnBuildingStateChanged(bool _active)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            if (!Initialized)
                return;

            // The button is disabled while a building process runs, even when CanBuild is true.
            Interactable = CanBuild() && !m_PlayerBuildings.IsInBuildingProcess;
        }

        /// <summary>
        /// The selection and cursor hooks do nothing for this button.
        /// </summary>
        public override void OnSelect()
        {
        }

        public override void OnDeselect()
        {
        }

        public override void OnCursorEnter()
        {
        }

        public override void OnCursorExit()
        {
        }

        public override void OnSubmit()
        {
            TryStartBuild();
            Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.ButtonClick, "ToolbarBuilding:" + BuildingID));
        }

        private bool CanBuild()
        {
            return m_PlayerBuildings.CanBuild(m_BuildingID) && Player.Skills.Learned("Build");
        }
    }
}
