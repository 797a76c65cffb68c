/*
 * Hooks a tutorial onto a UI selectable. Awake subscribes OnSelected and OnSubmited to the
 * CustomSelectable's events, and subclasses override those handlers to complete tutorial steps.
 * DeleteUnusedComponent unsubscribes them and destroys the component once it has no further use.
 * The Tutorial and Selectable properties find and cache their targets on first access.
 */
using BrandNewUI;
using UnityEngine;

namespace TutorialUI
{
    public abstract class AbstractTutorialUIButton : MonoBehaviour
    {
        PlayerUIBehaviour m_PlayerUIBehaviour;
        protected TutorialHintSystem Tutorial
        {
            get
            {
                if (m_PlayerUIBehaviour == null)
                {
                    // Only parents are searched. While nothing is found, the field stays null and
                    // the search repeats on every access.
                    m_PlayerUIBehaviour = ComponentHelper.FindComponentInGameObject<PlayerUIBehaviour>(gameObject,
                        ComponentHelper.SeekPriority.ParentOnly);
                }

                return m_PlayerUIBehaviour.Player.Tutorial;
            }
        }

        protected CustomSelectable m_Selectable;

        protected virtual CustomSelectable Selectable
        {
            get
            {
                if (m_Selectable == null)
                {
                    m_Selectable = GetComponent<CustomSelectable>();
                }

                return m_Selectable;
            }
        }

        protected virtual void Awake()
        {
            Selectable.Submited += OnSubmited;
            Selectable.Selected += OnSelected;
        }

        /// <summary>
        /// Handlers are removed before Destroy, so the selectable stops calling into this component
        /// once it is gone.
        /// </summary>
        protected virtual void DeleteUnusedComponent()
        {
            Selectable.Selected -= OnSelected;
            Selectable.Submited -= OnSubmited;
            Destroy(this);
        }

        protected virtual void OnSelected(CustomSelectable a)
        {

        }

        protected virtual void OnSubmited(CustomSelectable a)
        {

        }
    }
}
