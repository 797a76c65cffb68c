/*
 * Turns right-clicks on a scroll view into marker positions. The click's screen point is converted
 * into the local space of the ScrollRect's content and passed to MarkAdded, so a position stays
 * tied to the content whatever the scroll offset.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class NewMarkerPlacer : PlayerUIBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Starts as an empty handler, so Invoke has a target before any listener is attached.
        /// </summary>
        public Action<Vector2> MarkAdded = a => { };

        private ScrollRect m_Scroll;

        protected override void OnInit()
        {
            m_Scroll = GetComponent<ScrollRect>();

            if (m_Scroll == null)
            {
                Debug.LogError("NewMarkerPlacer cant find scrollable content");
            }
        }

        protected override void OnUninit()
        {

        }

        protected override void OnUpdate()
        {

        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                Vector2 pos = Vector2.zero;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Scroll.content, eventData.position, eventData.pressEventCamera, out pos);
                MarkAdded.Invoke(pos);
            }
        }
    }
}
