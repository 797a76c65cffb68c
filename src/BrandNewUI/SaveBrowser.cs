/*
 * Shows the saved games as a list of SaveLine rows, newest first, with Load and Delete buttons
 * that act on the row last selected or submitted. Refresh rebuilds every row from
 * MainMenuManager.ListSavedGames and runs on enable and after a delete. Clear unhooks and destroys
 * the rows and forgets the selection; it runs on disable and at the start of Refresh. Deleting
 * asks for confirmation through the shared popup, and loading hands the save's GameID to the
 * SaveSelectorMenu before switching to its state. On a gamepad, holding the right stick scrolls
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectableRoot))]
    [DisallowMultipleComponent]
    public class SaveBrowser : MainMenuUIBehaviour
    {
        [SerializeField] private KeyHint[] m_Hints;

        [SerializeField] private SaveLine m_SaveLinePrefab;
        [SerializeField] private RectTransform m_SaveLineContainer;

        [SerializeField] private Text m_NoSavesText;

        [SerializeField] private ScrollToSelection m_ScrollToSelection;

        [SerializeField] private SaveSelectorMenu m_SaveSelectorMenu;
        
        [Header("Buttons")]
        [SerializeField] private CustomSelectable m_LoadButton;
        [SerializeField] private CustomSelectable m_DeleteButton;

        private List<SaveLine> m_Lines = new List<SaveLine>();

        /// <summary>
        /// Save chosen for deletion, kept apart from m_CurrentSelectedSave so that the confirmed
        /// delete targets the save named in the popup, even if the selection changes or is cleared
        /// in the meantime.
        /// </summary>
        private KeyValueStorage.KVSSaveInfo m_CashedSave;
        /// <summary>
        /// Row last selected or submitted, or null after Clear. UpdateOperationButtons enables Load
        /// and Delete from it.
        /// </summary>
        private KeyValueStorage.KVSSaveInfo m_CurrentSelectedSave;

        private MappingSet m_ScrollMappings;

        public override void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            base.Init(mainMenuManager, changeStateAction, backAction);

            foreach (KeyHint hint in m_Hints)
                hint.Init(Root.MappingController);

            // Right stick up/down scroll the list. The set is registered only while the screen is
            // enabled.
            m_ScrollMappings = new MappingSet("ControlsOptions_Scroll", new Dictionary<InputAction, Action<InputKeyActionType>>
            {
                { InputAction.RightStickUp, OnScrollUp },
                { InputAction.RightStickDown, OnScrollDown }
            });
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (Root.MappingController != null)
            {
                Root.MappingController.RegisterMapping(m_ScrollMappings);
                Root.MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
            }

            m_LoadButton.Submited += OnLoadSubmitted;
            m_DeleteButton.Submited += OnDeleteSubmitted;
 
            Refresh();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (Root.MappingController != null)
            {
                Root.MappingController.UnregisterMapping(m_ScrollMappings);
                Root.MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
            }

			m_LoadButton.Submited -= OnLoadSubmitted;
			m_DeleteButton.Submited -= OnDeleteSubmitted;

            // A delete popup still open when the screen is disabled no longer deletes anything
            // when confirmed.
            MainMenuManager.PopUp.Confirmed -= OnPopUpConfirmed;

            // Destroys all rows; OnEnable rebuilds them through Refresh.
            Clear();
        }

        private void OnLoadSubmitted(CustomSelectable a)
        {
            LoadGame();
        }

        private void OnSaveSelected(KeyValueStorage.KVSSaveInfo s)
        {
            m_CurrentSelectedSave = s;
            UpdateOperationButtons();
            // Keeps the newly selected row visible inside the scroll view.
            m_ScrollToSelection.ScrollToCurrentSelectable();
        }

        private void OnDeleteSubmitted(CustomSelectable a)
        {
            if (m_CurrentSelectedSave == null)
            {
                Debug.LogError("No save currently selected");
                return;
            }

            m_CashedSave = m_CurrentSelectedSave;

            MainMenuManager.ShowPopup(
                "PopupWindow:DeleteSave:Title".T(new Dictionary<string, string>{ { "[save_name]", m_CurrentSelectedSave.ServerName } }),
                "PopupWindow:DeleteSavePositive".T(), null, true);
            MainMenuManager.PopUp.Confirmed += OnPopUpConfirmed;
        }

        private void OnPopUpConfirmed()
        {
            MainMenuManager.PopUp.Confirmed -= OnPopUpConfirmed;

            if (m_CashedSave != null)
            {
                // Deletes the whole save group found for the save's GameID, not just one entry.
                // Refresh then rebuilds the list, which also clears the selection.
                MainMenuManager.DeleteSaves(MainMenuManager.GetSaveGroup(m_CashedSave.GameID));
                Refresh();
            }
        }

        private void OnSaveSubmitted(KeyValueStorage.KVSSaveInfo s)
        {
            m_CurrentSelectedSave = s;

            // An unsupported save is still recorded as current, which keeps Delete usable, but it
            // is never loaded from here.
            if(!s.Supported)
                return;

            // On gamepad, the first submit moves focus to Load so a second press loads. Other
            // devices load right away.
            if (Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                m_LoadButton.Select(false);
            else
                LoadGame();
        }

        private void OnCurrentInputDeviceChanged()
        {
            if (Root.MappingController == null)
                return;

            if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                Root.SelectFirst();
        }

        private void OnScrollUp(InputKeyActionType type)
        {
            if(type != InputKeyActionType.Hold)
                return;

            // The step is 5 scrollbar-handle sizes per second. With a handle size of 0.2 and a
            // 0.02 s frame, the position rises by 0.02, clamped at 1, the top of the view.
            float moveDelta = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
            float target = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition + moveDelta;
            if (target > 1)
                target = 1;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = target;
        }

        private void OnScrollDown(InputKeyActionType type)
        {
            if(type != InputKeyActionType.Hold)
                return;

            float moveDelta = Time.deltaTime * 5 * m_ScrollToSelection.ScrollRect.verticalScrollbar.size;
            // Same step downward, clamped at 0, the bottom of the view.
            float target = m_ScrollToSelection.ScrollRect.verticalNormalizedPosition - moveDelta;
            if (target < 0)
                target = 0;
            m_ScrollToSelection.ScrollRect.verticalNormalizedPosition = target;
        }

        private void LoadGame()
        {
            if (m_CurrentSelectedSave == null)
            {
                Debug.LogError("No save currently selected");
                return;
            }
            // The selector is given the GameID before its state is entered.
            m_SaveSelectorMenu.InitializeLabels(m_CurrentSelectedSave.GameID);
            ChangeStateAction(MenuStateCode.SaveSelector);
        }

        private void Refresh()
        {
            Clear();

            // Ordering by seconds from a fixed reference time gives the same result as ordering
            // newest-first by LastWriteTime.
            var saves = MainMenuManager.ListSavedGames().OrderByDescending(kvsinfo => (kvsinfo.LastWriteTime - new DateTime(2010,1,1)).TotalSeconds).ToList();
            // Saves without a PlayerID look up the character under a local name. That name is the
            // Steam username when Steam is initialised, otherwise the literal "Player".
            string myID = "Player";
            if (SteamManager.Initialized)
                myID = MainMenuManager.GetUsername();
            foreach (KeyValueStorage.KVSSaveInfo save in saves)
            {
                SaveLine line = Instantiate(m_SaveLinePrefab, m_SaveLineContainer);
                string playerId = save.PlayerID;
                if(string.IsNullOrEmpty(playerId))
                    playerId = myID;
                CharacterSelectedInfo myCharInfo;
                // On a miss, myCharInfo keeps its default value and SaveLine.Init hides the
                // character icon.
                save.SelectedCharacters.TryGetValue((PlayerId)playerId, out myCharInfo);
                line.Init(save, myCharInfo);
                line.Selected += OnSaveSelected;
                line.Submited += OnSaveSubmitted;
                m_Lines.Add(line);
            }

            // The empty-list text shows only when there are no saves.
            m_NoSavesText.gameObject.SetActive(saves.Count == 0);
            
            if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                Root.SelectFirst();

            // Syncs Load and Delete with whatever selection is current after the rows were
            // rebuilt.
            UpdateOperationButtons();
        }

        private void Clear()
        {
            foreach (SaveLine line in m_Lines)
            {
                // Handlers are removed before Destroy, which Unity defers to the end of the frame,
                // so a dying row cannot report to this browser in between.
                line.Selected -= OnSaveSelected;
                line.Submited -= OnSaveSubmitted;
                Destroy(line.gameObject);
            }
            m_Lines.Clear();

            m_CurrentSelectedSave = null;
            UpdateOperationButtons();
        }

        private void UpdateOperationButtons()
        {
            // Load needs a supported save; Delete accepts any selected save.
            m_LoadButton.Interactable = m_CurrentSelectedSave != null && m_CurrentSelectedSave.Supported;
            m_DeleteButton.Interactable = m_CurrentSelectedSave != null;
        }
    }
}
