/*
 * Edits a building's custom name from a sign. SetObjectUID resolves the building, and the window's
 * Opened event loads that building's name into the input field. Submitting the field starts
 * editing under a dedicated mapping set that binds many other actions to a no-op. Accept or the OK
 * button send the text as a ChangeCustomNameCmd, while Back leaves editing without sending. A
 * counter shows how many characters remain under m_LetterLimit, which also caps the field.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class SignWindow : SelectableRootPlayerUIBehaviour, IObjectWindow
    {
        [Header("References")]
        [SerializeField] private InputField m_InputField;
        [SerializeField] private OutlineSelectable   m_InputFieldSelectable;
        [SerializeField] private OutlineSelectable   m_OkButton;
        [SerializeField] private Image               m_InputFieldIcon;
        [SerializeField] private Text                m_LetterLimitText;
        [SerializeField] private KeyHint[] m_Hints;
       
        [Header("Data")]
        [SerializeField] private int m_LetterLimit = 100;
        
        private readonly System.Action<InputKeyActionType> m_EmptyCallback = a => { };

        private MappingSet   m_InputFieldMappings;
        private MappingSet   m_BackMappings;
        private IWindow m_Window;
        
        /// <summary>
        /// Resolved lazily from the same GameObject and cached; OnInit uses it to hook the Opened
        /// and Closed events.
        /// </summary>
        private IWindow Window
        {
            get
            {
                if (m_Window == null)
                    m_Window = GetComponent<IWindow>();
                return m_Window;
            }
        }
    
        private IBuilding    m_Building;

        public UID ObjectUID { get; private set; }


        protected override void OnInit()
        {
            base.OnInit();
            foreach (var hint in m_Hints)
            {
                hint.Init(MappingController);
            }
            Window.Opened += OnWindowOpened;
            Window.Closed += OnWindowClosed;
            
            m_InputFieldSelectable.Submited += OnInputFieldSubmited;
            m_InputFieldSelectable.Selected += OnInputFieldSelected;
            m_InputFieldSelectable.Deselected += OnInputFieldDeselected;
            m_OkButton.Submited += OnOkSubmited;
           
            // While the name is being edited, Back cancels, Accept and Chat commit, and every
            // other listed movement, menu, stick and action binding goes to m_EmptyCallback.
            m_InputFieldMappings = new MappingSet("Sign_InputField", new Dictionary<InputAction, System.Action<InputKeyActionType>>
            {
                { InputAction.Back,          OnInputBack },
                { InputAction.Accept,        OnInputAccept },
                { InputAction.Chat,          OnInputAccept },
                { InputAction.Up,            m_EmptyCallback },
                { InputAction.Down,          m_EmptyCallback },
                { InputAction.Left,          m_EmptyCallback },
                { InputAction.Right,         m_EmptyCallback },
                { InputAction.AltLeft,       m_EmptyCallback },
                { InputAction.AltRight,      m_EmptyCallback },
                { InputAction.Drop,          m_EmptyCallback },
                { InputAction.Use,           m_EmptyCallback },
                { InputAction.Equipment,     m_EmptyCallback },
                { InputAction.Build,         m_EmptyCallback },
                { InputAction.Map,           m_EmptyCallback },  
                { InputAction.Journal,       m_EmptyCallback },  
                { InputAction.PlayerList,    m_EmptyCallback },  
                { InputAction.RotateLeft,    m_EmptyCallback },  
                { InputAction.RotateRight,   m_EmptyCallback },  
                { InputAction.SwapWeapons,   m_EmptyCallback },  
                { InputAction.Sprint,        m_EmptyCallback },  
                { InputAction.OpenInventory, m_EmptyCallback },  
                { InputAction.MoveToCursor,  m_EmptyCallback },  
                { InputAction.LeftAction,    m_EmptyCallback },  
                { InputAction.RightAction,   m_EmptyCallback },  
                { InputAction.Console,       m_EmptyCallback },  
                { InputAction.LockTarget,    m_EmptyCallback },  
                { InputAction.PickNextTarget,m_EmptyCallback },  
                { InputAction.ToggleToolBar, m_EmptyCallback },  
                { InputAction.Attack,        m_EmptyCallback },  
                { InputAction.ToggleInventoryMode, m_EmptyCallback },  
                { InputAction.RightStickUp,  m_EmptyCallback },  
                { InputAction.RightStickDown,m_EmptyCallback },  
                { InputAction.RightStickRight, m_EmptyCallback },  
                { InputAction.RightStickLeft,m_EmptyCallback },  
                { InputAction.MapLegeng,     m_EmptyCallback },  
                { InputAction.Menu,          m_EmptyCallback },  
            });
            
            m_BackMappings = new MappingSet("Sign_Back", new Dictionary<InputAction, System.Action<InputKeyActionType>>
            {
                { InputAction.Back,           OnBack },
            });
            
            m_InputField.onValueChanged.AddListener(OnInputValueChanged);

            // The field's own limit matches the counter, so typing can't push the remaining count
            // below zero.
            m_InputField.characterLimit = m_LetterLimit;

            // Called once directly so the counter and icon match whatever text the field starts
            // with.
            OnInputValueChanged(m_InputField.text);
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            
            Window.Opened -= OnWindowOpened;
            Window.Closed -= OnWindowClosed;
           
            m_InputFieldSelectable.Submited -= OnInputFieldSubmited;
            m_InputFieldSelectable.Selected -= OnInputFieldSelected;
            m_InputFieldSelectable.Deselected -= OnInputFieldDeselected;
            m_OkButton.Submited -= OnOkSubmited;
           
            m_InputField.onValueChanged.RemoveListener(OnInputValueChanged);
            
            // Drops the editing mapping in case uninit happens mid-edit.
            MappingController.UnregisterMapping(m_InputFieldMappings);
        }

        protected override void OnUpdate()
        {
        }

        protected override void WasSelected(CustomSelectable s)
        {
        }

        #region Input Field

        private void OnInputFieldSubmited(CustomSelectable a)
        {
            m_InputField.ActivateInputField();
            m_InputFieldIcon.gameObject.SetActive(false);

            MappingController.RegisterMapping(m_InputFieldMappings);
        }

        private void OnInputFieldSelected(CustomSelectable a)
        {
            m_InputField.interactable = true;
        }

        private void OnInputFieldDeselected(CustomSelectable a)
        {
            m_InputField.interactable = false;
        }

        /// <summary>
        /// Acts only on the press phase. Leaves editing without sending; the typed text stays in
        /// the field until the next open reloads the building's name.
        /// </summary>
        private void OnInputBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
                return;
            MappingController.UnregisterMapping(m_InputFieldMappings);
            m_InputField.DeactivateInputField();
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
        }

        /// <summary>
        /// Acts only on the press phase. Sends the current text as the building's new custom name.
        /// </summary>
        private void OnInputAccept(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
                return;
            MappingController.UnregisterMapping(m_InputFieldMappings);
            m_InputField.DeactivateInputField();
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
            Player.SendCommand(new ChangeCustomNameCmd()
            {
                Receiver = (uint)ObjectUID,
                Name = m_InputField.text
            });
        }

        #endregion
        
        /// <summary>
        /// Closes the window on a Back press unless the inventory root's BlockMoveSelection is set.
        /// </summary>
        private void OnBack(InputKeyActionType type)
        {
            if (type != InputKeyActionType.Down)
                return;
            if (PlayerUIRoot.InventoryRoot.BlockMoveSelection)
            {
                return;
            }
            Window.Close();
        }

        /// <summary>
        /// Must run before the window opens, because OnWindowOpened reads m_Building.CustomName.
        /// </summary>
        public void SetObjectUID(UID objectUID)
        {
            ObjectUID = objectUID;
            m_Building = Locator.ObjectCreator.Get<IBuilding>(ObjectUID);
        }

        /// <summary>
        /// The counter shows the characters left: with the limit at 100 and 30 characters typed, it
        /// shows 70.
        /// </summary>
        private void OnInputValueChanged(string text)
        {
            m_LetterLimitText.text = (m_LetterLimit - text.Length).ToString();
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
        }

        /// <summary>
        /// Registers the selectable root's mapping and the Back mapping, then loads the stored
        /// name; OnWindowClosed undoes both registrations.
        /// </summary>
        private void OnWindowOpened()
        {
            Root.RegisterMapping();
            m_InputFieldIcon.gameObject.SetActive(m_InputField.text.Length == 0);
            MappingController.RegisterMapping(m_BackMappings);
            m_InputField.text = m_Building.CustomName;
        }

        /// <summary>
        /// Also drops the editing mapping in case the window closes while the name is being edited.
        /// </summary>
        private void OnWindowClosed()
        {
            Root.UnregisterMapping();
            MappingController.UnregisterMapping(m_BackMappings);
            MappingController.UnregisterMapping(m_InputFieldMappings);
        }
        
        /// <summary>
        /// Passes Down to OnInputAccept so its press check succeeds and the name is sent, then
        /// closes the window.
        /// </summary>
        private void OnOkSubmited(CustomSelectable a)
        {
            OnInputAccept(InputKeyActionType.Down);
            Window.Close();
        }
    }
}
