// Stand-in for Unity's UI: Selectable, the base of the UI controls (UnityEngine.UI). It follows the pointer and the
// interactable flag into a selection state and hands each change to DoStateTransition; the tinting itself is drawing
// and does nothing here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        private bool m_Interactable = true;
        private bool m_PointerInside;
        private bool m_PointerDown;

        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white,
            pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
            disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f)
        };

        public Graphic targetGraphic { get; set; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, false);
            }
        }

        /// <summary>Interactable unless turned off here or by an enabled CanvasGroup above.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // Unity stops this walk at a CanvasGroup with ignoreParentGroups set; this stub
            // ignores that flag, so every enabled group above counts.
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                        return false;
                }
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                if (m_PointerDown)
                    return SelectionState.Pressed;
                if (m_PointerInside)
                    return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        public virtual void Select()
        {
            // Unity returns early while the EventSystem is already selecting; this stub has no
            // such check.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_PointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            m_PointerInside = false;
            m_PointerDown = false;
            base.OnDisable();
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable())
                return;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            // Unity selects on press only when the navigation mode isn't None; this stub has no
            // navigation and always selects an interactable control.
            if (IsInteractable())
                Select();
            m_PointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_PointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_PointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_PointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }
    }
}
