using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A abstract class for creating and updating <see cref="UIHint"/>. Listens to input device and window events.
    /// Don't override UIHint or IHint unless it is necessary
    /// </summary>
    /// <typeparam name="T"> A type of the component the <see cref="UIHint"/> is created for (Player, ScrapSourceTerminal, etc.)</typeparam>
    public abstract class UIHintCreator<T> : UIHintCreator<T, UIHint>{
    }

    /// <summary>
    /// Hint lifetime follows an owner list: the hint is created on the first owner added and
    /// destroyed when the list becomes empty.
    /// </summary>
    public abstract class UIHintCreator<T, V> : PlayerUIBehaviour, IHint where V : UIHint {
        protected enum ShowingType {
            OnlyKeyboard,
            OnlyGamePad,
            Both,
        }

        protected T Target;

        /// <summary>
        /// An instance of created UIHint
        /// </summary>
        protected V Hint;
        /// <summary>
        /// A prefab of UIHint using by the creator
        /// </summary>
        protected V m_UIHintPrefab;
        /// <summary>
        /// An instance of created PopupMessage
        /// </summary>
        protected PopupMessage PopupMessage;

        private Transform m_HintParentTransform;
        private HintsWithPopupRoot m_HintRootPrefab;
        private PopupMessage m_PopupMessagePrefab;

        /// <summary>
        /// An instance of created <see cref="HintsWithPopupRoot"/>. It is a parent GameObject for <see cref="UIHint"/> and children of it. It set as a child of otherUIRoot when it is created.
        /// </summary>
        private HintsWithPopupRoot m_HintsWithPopupRoot;

        /// <summary>
        /// A text showing on the UI hint
        /// </summary>
        protected abstract string HintText { get; }
        /// <summary>
        /// It indicates which Control type will show the <see cref="UIHint"/>
        /// </summary>
        protected abstract ShowingType Type { get; }
        /// <summary>
        /// Offset from UIHintCreator.Target position to position of created UIHint
        /// </summary>
        protected abstract Vector3 HintOffset { get; }

        /// <summary>
        /// Indicate if the hint is active
        /// </summary>
        public bool IsActive{
            get {
                return Hint != null;
            }
        }
        /// <summary>
        /// Indicate if the popup message is active
        /// </summary>
        public bool PopupIsActive {
            get {
                return PopupMessage != null;
            }
        }

        /// <summary>
        /// An instance of created <see cref="HintsWithPopupRoot"/>.
        /// Created at first call.
        /// </summary>
        private HintsWithPopupRoot HintsWithPopupRoot {
            get {
                if (m_HintsWithPopupRoot == null) {
                    // The root is created on first use and linked to follow the hint transform at
                    // HintOffset.
                    m_HintsWithPopupRoot = Instantiate<HintsWithPopupRoot>(original:m_HintRootPrefab, parent:m_HintParentTransform);
                    TransformLinker.Link(m_HintsWithPopupRoot, HintTransform, HintOffset, true, true);
                }
                return m_HintsWithPopupRoot;
            }
        }

        protected virtual Transform HintTransform
        {
            get
            {
                return transform;
            }
        }
        /// <summary>
        /// A method to set prefabs. For UIHint, HintsWithPopupRoot and PopupMessage.
        /// </summary>
        public void SetPrefabs(V uiHint,  HintsWithPopupRoot hintsWithPopupRootPrefab, PopupMessage popupPrefab)
        {
            m_UIHintPrefab = uiHint;
            m_HintRootPrefab = hintsWithPopupRootPrefab;
            m_PopupMessagePrefab = popupPrefab;
        }

        /// <summary>
        /// Update the content of created UIHint
        /// </summary>
        public virtual void UpdateHintContent(string text = null, bool animated = true) {
            // Before a hint exists the update does nothing; the content is set when the hint is
            // created.
            var hint = Hint as UIHint;
            if (hint == null) {
                return;
            }
            hint.SetText(text: text ?? HintText);
        }
        /// <summary>
        /// Create and activate UIHint for given owner. UIHintCreator can only have one instance of UIHint. In case if UIHint already active, it only adds parameter owner to its owner list.
        /// Add owner and create a UIHint prefab if it is not created yet, if active is true. Opposite - removes owner and destroy UIHint prefab if the owner list is empty after removing.
        /// </summary>
        public virtual void ActivateHint(bool active, OwnerType owner = OwnerType.None) {
            // Mouse owners are ignored entirely, so they never register glow or keep a hint alive.
            if(owner == OwnerType.Mouse)
            {
                return;
            }
            if (active)
            {
                PlayerUIRoot.GlowController.RegisterObject(gameObject);
            }
            else
            {
                PlayerUIRoot.GlowController.UnregisterObject(gameObject);
            }
            if (active) {
                // Duplicate owners are allowed; each Remove takes out one entry, so every add
                // needs its own matching remove.
                m_Owners.Add(item: owner);
                if(m_Owners.Count == 1)
                {
                    Hint = CreateHint();
                    
                    if (Hint != null) {
                        // Child behaviours and key hints need this player's controllers before
                        // they can show anything.
                        foreach(var playerUIBehaviour in Hint.GetComponentsInChildren<PlayerUIBehaviour>())
                        {
                            playerUIBehaviour.Init(player:Player, mappingController:MappingController, locator:Locator, root:PlayerUIRoot);
                        }
                        foreach(var keyHint in Hint.GetComponentsInChildren<KeyHint>())
                        {
                            keyHint.Init(MappingController);
                        }
                        UpdateHintContent(text: null, animated: false);
                        // Applies the device filter at once so a new hint is hidden on a device it
                        // does not support.
                        OnCurrentInputDeviceChanged();
                    } else {
                        Debug.Log(message: "Can't create UIHint prefab");
                    }
                }
            } else {
                if (m_Owners.Contains(item: owner)) {
                    m_Owners.Remove(item: owner);
                }
                if (m_Owners.Count == 0 && Hint != null) {
                    Destroy(obj:Hint.gameObject);
                    Hint = null;
                }
            }
            if(Hint!=null)
            {
                // The key icon shows only while an Overlap owner is present.
                Hint.SetKeyHintRootActive(active:m_Owners.Contains(OwnerType.Overlap));
            } 
        }
        /// <summary>
        /// Create the <see cref="UIHint"/> as a child of <see cref="HintsWithPopupRoot"/>.
        /// </summary>
        protected virtual V CreateHint() {
            var hint = Instantiate(original: m_UIHintPrefab, parent: HintsWithPopupRoot.HintRoot);

            return hint;
        }

        public virtual void ShowPopup(string text, float lifeTime) {
            // Only one popup exists at a time; a new one replaces the old.
            HidePopup();
            PopupMessage = Instantiate<PopupMessage>(m_PopupMessagePrefab, HintsWithPopupRoot.PopupRoot);
            // HidePopup is the expiry callback, which destroys the popup and clears the reference.
            PopupMessage.Init(text, lifeTime, HidePopup);
        }

        public virtual void HidePopup() {
            if (PopupMessage == null) {
                return;
            }
            Destroy(obj: PopupMessage.gameObject);
            PopupMessage = null;
        }

        protected override void OnInit() {
            // Assumes this GameObject carries a T component; Target stays null otherwise.
            Target = GetComponent<T>();
            m_HintParentTransform = PlayerUIRoot.OtherUIRoot.transform;
            MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
            PlayerUIRoot.WindowsRoot.AnyWindowOpened += OnAnyWindowOpened;
            PlayerUIRoot.WindowsRoot.AnyWindowClosed += OnAnyWindowClosed;
            OnCurrentInputDeviceChanged();
        }

        protected override void OnUninit() {
            MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
            PlayerUIRoot.WindowsRoot.AnyWindowOpened -= OnAnyWindowOpened;
            PlayerUIRoot.WindowsRoot.AnyWindowClosed -= OnAnyWindowClosed;
            // Removes the link so the root stops following the hint transform.
            TransformLinker.RemoveLink(HintTransform);
            HidePopup();
            if (Hint != null) {
                Destroy(obj: Hint.gameObject);
                Hint = null;
            }
            m_Owners.Clear();
            if (m_HintsWithPopupRoot != null) {
                Destroy(obj: m_HintsWithPopupRoot.gameObject);
                m_HintsWithPopupRoot = null;
            }
        }

        protected override void OnUpdate() {
        }

        protected void OnCurrentInputDeviceChanged() {
            if (Hint == null) {
                return;
            }
            // Reactivated first, unless a window is open, so the switch only has to hide; Both never hides.
            Hint.gameObject.SetActive(!m_AnyWindowOpen);
            if(MappingController.CurrentInputDevice == InputDeviceType.GamePad)
            {
                // Removes mouse owners when the gamepad becomes active.
                m_Owners.RemoveAll((o)=>o == OwnerType.Mouse);
            }
            switch (Type) {
                case ShowingType.OnlyKeyboard :
                    if (MappingController.CurrentInputDevice != InputDeviceType.Keyboard) {
                        Hint.gameObject.SetActive(false);
                    }
                    break;
                case ShowingType.OnlyGamePad :
                    if (MappingController.CurrentInputDevice != InputDeviceType.GamePad) {
                        Hint.gameObject.SetActive(false);
                    }
                    break;
            }
        }

        private List<OwnerType> m_Owners = new List<OwnerType>();

        private bool m_AnyWindowOpen;

        void OnAnyWindowClosed() {
            m_AnyWindowOpen = false;
            if (Hint != null) {
                Hint.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hints are hidden while any window is open and shown again on any close, so a device
        /// filter may be overridden then.
        /// </summary>
        void OnAnyWindowOpened() {
            m_AnyWindowOpen = true;
            if (Hint != null) {
                Hint.gameObject.SetActive(false);
            }
        }
    }
}
