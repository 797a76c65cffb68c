// Stand-in for Unity's UI: ExecuteEvents, which sends an event to the handlers on an object (UnityEngine.EventSystems).
// The start feeds its clicks and keys through Execute, as Unity's input module does.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T result))
                throw new ArgumentException($"Invalid type: {data.GetType()} passed to event expecting {typeof(T)}");
            return result;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (handler, data) => handler.OnPointerEnter(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (handler, data) => handler.OnPointerExit(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (handler, data) => handler.OnPointerDown(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (handler, data) => handler.OnPointerUp(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, data) => handler.OnPointerClick(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } =
            (handler, data) => handler.OnBeginDrag(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IDragHandler> dragHandler { get; } =
            (handler, data) => handler.OnDrag(ValidateEventData<PointerEventData>(data));

        public static EventFunction<IEndDragHandler> endDragHandler { get; } =
            (handler, data) => handler.OnEndDrag(ValidateEventData<PointerEventData>(data));

        /// <summary>
        /// Runs functor on every active and enabled component of target that handles T; true if there was one.
        /// Entering an object also marks the pointer as over it (as Unity's input module does) until it exits.
        /// A handler that throws is logged and the others still run.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null)
                return false;

            var pointer = eventData as PointerEventData;
            if (pointer != null && typeof(T) == typeof(IPointerEnterHandler))
            {
                pointer.pointerEnter = target;
                if (eventData.eventSystem != null)
                    eventData.eventSystem.m_PointerOver = target;
            }

            var handlers = new List<T>();
            foreach (var component in target.GetComponents<Component>())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    handlers.Add(handler);
            }

            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (pointer != null && typeof(T) == typeof(IPointerExitHandler))
            {
                if (pointer.pointerEnter == target)
                    pointer.pointerEnter = null;
                if (eventData.eventSystem != null && eventData.eventSystem.m_PointerOver == target)
                    eventData.eventSystem.m_PointerOver = null;
            }

            return handlers.Count > 0;
        }
    }
}
