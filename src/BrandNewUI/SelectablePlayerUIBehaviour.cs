/*
 * Bridges a CustomSelectable on the same game object to the hooks of a PlayerUIBehaviour subclass.
 * OnInit subscribes to the selectable's events: selection, deselection, submit and cursor events
 * are forwarded to the abstract methods, and interactable changes go to the virtual
 * OnInteractableStateChanged. OnUninit removes the same six handlers. Select, Submit, Interactable
 * and RectTransform delegate to the selectable, and the implicit conversion lets an instance be
 * passed wherever a CustomSelectable is expected.
 */
using UnityEngine;

namespace BrandNewUI
{
    [RequireComponent(typeof(CustomSelectable))]
    [DisallowMultipleComponent]
    public abstract class SelectablePlayerUIBehaviour : PlayerUIBehaviour
    {
        private CustomSelectable m_Selectable;


        public RectTransform RectTransform { get { return Selectable.RectTransform; } }

        public bool Interactable { get { return Selectable.Interactable; } set { Selectable.Interactable = value; } }

        /// <summary>
        /// Looked up on first use and then cached. A null result is looked up again on the next
        /// access.
        /// </summary>
        public CustomSelectable Selectable
        {
            get
            {
                if (m_Selectable != null)
                {
                    return m_Selectable;
                }
                return m_Selectable = GetComponent<CustomSelectable>();
            }
        }

        protected override void OnInit()
        {
            Selectable.Selected += Selectable_Selected;
            Selectable.Deselected += Selectable_Deselected;
            Selectable.Submited += Selectable_Submited;
            Selectable.InteractableStateChanged += OnInteractableStateChanged;
            Selectable.CursorEntered += Selectable_CursorEntered;
            Selectable.CursorExited += Selectable_CursorExited;
        }



        /// <summary>
        /// Must mirror OnInit handler for handler, or handlers stay subscribed after uninit.
        /// </summary>
        protected override void OnUninit()
        {
            Selectable.Selected -= Selectable_Selected;
            Selectable.Deselected -= Selectable_Deselected;
            Selectable.Submited -= Selectable_Submited;
            Selectable.InteractableStateChanged -= OnInteractableStateChanged;
            Selectable.CursorEntered -= Selectable_CursorEntered;
            Selectable.CursorExited -= Selectable_CursorExited;
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to react to interactable changes.
        /// </summary>
        protected virtual void OnInteractableStateChanged(CustomSelectable selectable, bool interactable)
        {

        }

        private void Selectable_Submited(CustomSelectable obj)
        {
            OnSubmit();
        }
        private void Selectable_Deselected(CustomSelectable obj)
        {
            OnDeselect();
        }
        private void Selectable_Selected(CustomSelectable obj)
        {
            OnSelect();
        }
        private void Selectable_CursorEntered(CustomSelectable obj)
        {
            OnCursorEnter();
        }
        private void Selectable_CursorExited(CustomSelectable obj)
        {
            OnCursorExit();
        }

        /// <summary>
        /// Runs in the editor. When the required component is missing, it logs an error, adds one
        /// and asks the selectable to rebuild.
        /// </summary>
        private void OnValidate()
        {
            if (GetComponent<CustomSelectable>())
            {
                return;
            }

            Debug.LogErrorFormat("Validating 'SelectablePlayerUIBehaviour' on {0} game object: 'CustomSelectable' component added.", gameObject.name);
            gameObject.AddComponent<CustomSelectable>();
            Selectable.RequestRebuild();
        }

        protected override void OnUpdate()
        {

        }

        public abstract void OnSelect();

        public abstract void OnDeselect();

        public abstract void OnSubmit();

        public abstract void OnCursorEnter();

        public abstract void OnCursorExit();


        public virtual void Select()
        {
            Selectable.Select();
        }

        public virtual void Submit()
        {
            Selectable.Submit();
        }





        public static implicit operator CustomSelectable(SelectablePlayerUIBehaviour b)
        {
            return b.Selectable;
        }
    }
}
