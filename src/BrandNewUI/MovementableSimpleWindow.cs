/*
 * Base movable window. Open and Close reset the player camera offset, register or drop a Back
 * mapping, show or hide the GameObject and raise Opened or Closed. While open, it listens for
 * player state changes and closes itself on death or near-death. OnInit builds the Back mapping
 * and passes its own Player, MappingController, Locator and PlayerUIRoot to sibling
 * PlayerUIBehaviour components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
    public class MovementableSimpleWindow : PlayerUIBehaviour, IWindow
    {
        [SerializeField] private float m_WindowWidth;
        
        [SerializeField] private Vector2      m_ItemInfoPos;
        [SerializeField] private RectTransform m_ItemInfoRect;
        [SerializeField] private bool m_CloseInstantly = true;

        public event System.Action    Opened = () => { };
        public event System.Action    Closed = () => { };

        private MappingSet m_BackMappings;

        /// <summary>
        /// When a rect is assigned, returns the world position of its bottom-left corner (index 0
        /// from GetWorldCorners); otherwise returns the serialized fallback position.
        /// </summary>
        public Vector2 ItemInfoPosition
        {
            get 
            {
                if (m_ItemInfoRect != null)
                {
                    var temp = new Vector3[4];
                    m_ItemInfoRect.GetWorldCorners(temp);
                    Debug.Log("pos = " + temp[0]);
                    return temp[0];
                }
                 
                return m_ItemInfoPos;
            }
        }

        /// <summary>
        /// True when no item-info rect is assigned, which is the same case in which
        /// ItemInfoPosition returns m_ItemInfoPos.
        /// </summary>
        public bool Pizdec
        {
            get => m_ItemInfoRect == null;
        }

        public virtual void Open()
        {
            PlayerUIRoot.CameraMovement.PlayerCameraOffset = Vector3.zero;
            MappingController.RegisterMapping(m_BackMappings);
            gameObject.SetActive(true);
            Player.States.StateChanged += OnStateChanged;
            Opened();
        }

        private void OnStateChanged(PlayerStateController.State from, PlayerStateController.State to)
        {
            if (to is PlayerStateController.DeathState ||
                to is PlayerStateController.NearDeathState)
            {
                Close();
            }
        }

        /// <summary>
        /// With m_CloseInstantly false, the GameObject stays active; Closed is raised either way.
        /// </summary>
        public virtual void Close()
        {
            PlayerUIRoot.CameraMovement.PlayerCameraOffset = Vector3.zero;
            MappingController.UnregisterMapping(m_BackMappings);
            Player.States.StateChanged -= OnStateChanged;
            
            if(m_CloseInstantly)
                gameObject.SetActive(false);
            
            Closed();
        }


        protected override void OnInit()
        {                            
            // Acts only on the press phase, plays a menu sound only on gamepad, closes the window
            // and then reports a Back tutorial event.
            var backAction = new System.Action<InputKeyActionType>(type =>
            {
                if (type != InputKeyActionType.Down)
                    return;
                
                if (MappingController.CurrentInputDevice == InputDeviceType.GamePad)
                {
                    AudioSystem.GetInstance().PlayOverlaySound("MenuMovement");
                }
                
                Close();
                Player.NewTutorial.AuthNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.BackAction, "Window"));
            });  
         
            // The set name includes the GameObject name, so each window gets its own set;
            // LeftAction and QuickAction are bound to no-ops.
            m_BackMappings = new MappingSet(gameObject.name + "_" + nameof(MovementableSimpleWindow) + "_Back", new Dictionary<InputAction, System.Action<InputKeyActionType>>
            {
                { InputAction.Back,            backAction },
                { InputAction.LeftAction,      EmptyDelegate },
                { InputAction.QuickAction,     EmptyDelegate },
            });
            
            foreach (var i in GetComponents<PlayerUIBehaviour>())
            {
                if (!i.Equals(this))
                    i.Init(Player, MappingController, Locator, PlayerUIRoot);
            }
            
        }

        private readonly System.Action<Vector2>                   EmptyMoveDelegate = a => { };
        private readonly System.Action<InputKeyActionType>        EmptyDelegate = a => { };

        
        protected override void OnUninit()
        {
        }

        protected override void OnUpdate()
        {
        }

        GameObject IWindow.gameObject => gameObject;
    }
}
