/*
 * Base class for menu panels. MainMenuUI.Start calls Init with the manager and its state
 * callbacks. Init builds the cancel and navigation mapping sets, which the panel registers with
 * the root's MappingController while enabled and removes while disabled. Back input reaches the
 * shared Back callback through OnCancel. Directional input is forwarded to the
 * CustomSelectableRoot only when a gamepad is the current device.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectableRoot)), DisallowMultipleComponent]
    public class MainMenuUIBehaviour : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// No-op defaults let a panel call these before Init without a null check.
        /// </summary>
        protected Action<MenuStateCode> ChangeStateAction = a => { };
        protected Action BackAction = () => { };

        private CustomSelectableRoot m_Root;
        #endregion

        #region Properties
        /// <summary>
        /// Cached on first use; RequireComponent ensures the component exists on this object.
        /// </summary>
        protected CustomSelectableRoot Root
        {
            get
            {
                if(m_Root != null)
                {
                    return m_Root;
                }

                return m_Root = GetComponent<CustomSelectableRoot>();
            }
        }
        public MappingSet CancelMapping { get; private set; }
        public MappingSet NavigationMapping { get; private set; }
        protected MainMenuManager MainMenuManager { get; private set; }
        #endregion

        #region Methods
        private void OnCancel(InputKeyActionType type)
        {
            // Only the press triggers Back, so releasing the key does not step back a second time.
            if (type != InputKeyActionType.Down) return;
            BackAction();
        }
        protected virtual void OnEnable()
        {
            // A null controller means the root has not been given one yet; in that case nothing is
            // registered or selected.
            if (Root.MappingController != null)
            {
                Root.MappingController.RegisterMapping(CancelMapping);
                Root.MappingController.RegisterMapping(NavigationMapping);
                // With a gamepad the first selectable gets focus; any other device clears the
                // current selection.
                if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                {
                    Root.SelectFirst(null, false);
                }
                else
                {
                    Root.DeselectCurrent();
                }
            }
        }
        protected virtual void OnDisable()
        {
            if (Root.MappingController != null)
            {
                Root.MappingController.UnregisterMapping(CancelMapping);
                Root.MappingController.UnregisterMapping(NavigationMapping);
            }
        }
        /// <summary>
        /// Init can run while the object is already active, after OnEnable has passed, so
        /// registration is repeated below for active panels. Each directional handler checks the
        /// device at the moment of input, not at Init. Use and Drop act as down and up, and AltLeft
        /// and AltRight as left and right. Accept is forwarded for every device.
        /// </summary>
        public virtual void Init(MainMenuManager mainMenuManager, Action<MenuStateCode> changeStateAction, Action backAction)
        {
            CancelMapping = new MappingSet("MainMenuUI_Cancel", new Dictionary<InputAction, Action<InputKeyActionType>>() {
                { InputAction.Back, OnCancel }
            });
            NavigationMapping = new MappingSet("MainMenuUI_Navigation", new Dictionary<InputAction, Action<InputKeyActionType>>() {
                {InputAction.Up, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltUp(type);} },
                {InputAction.Down, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltDown(type);} },
                {InputAction.Right, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltRight(type);} },
                {InputAction.Left, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltLeft(type);} },
                {InputAction.AltRight, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltRight(type);} },
                {InputAction.AltLeft, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltLeft(type);} },
                {InputAction.Use, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltDown(type);} },
                {InputAction.Drop, type=>{if(Root.MappingController.CurrentInputDevice == InputDeviceType.GamePad) Root.OnAltUp(type);} },
                {InputAction.Accept, Root.OnAccept }
            });

            MainMenuManager = mainMenuManager;
            ChangeStateAction = changeStateAction;
            BackAction = backAction;

            // Also registers the root's own NavigationMapping and AcceptMapping, which OnEnable
            // does not register.
            if (gameObject.activeSelf)
            {
                Root.MappingController.RegisterMapping(CancelMapping);
                Root.MappingController.RegisterMapping(Root.NavigationMapping);
                Root.MappingController.RegisterMapping(Root.AcceptMapping);
                Root.MappingController.RegisterMapping(NavigationMapping);
            }
        }

        public virtual void InvokeBackAction()
        {
            BackAction();
        }
        #endregion
    }
}
