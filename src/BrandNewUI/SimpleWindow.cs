/*
 * Blocks player movement and rotation while a window is open. Open registers a mapping that binds
 * movement and rotation actions to no-op delegates, but only when DoesBlockMovingOnKeyboard is
 * set. It also subscribes empty handlers to the move-direction and scroll values. Close reverses
 * both steps. The mapping is built in OnInit, so Init must run before Open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BrandNewUI
{
    public class SimpleWindow : MovementableSimpleWindow
    {
        [SerializeField]
        protected bool DoesBlockMovingOnKeyboard = true;

        protected MappingSet m_MoveRotateMappings;

        /// <summary>
        /// Kept in readonly fields so Close unsubscribes the same delegate instances that Open
        /// subscribed.
        /// </summary>
        protected readonly Action<Vector2> EmptyMoveDelegate = (a) => { };
        protected readonly Action<InputKeyActionType> EmptyDelegate = (a) => { };

        public override void Open()
        {
            if (DoesBlockMovingOnKeyboard)
                MappingController.RegisterMapping(m_MoveRotateMappings);

            MappingController.SubscribeToValue(SubscribedValueType.MoveDirection, EmptyMoveDelegate);
            // Scroll takes the same Vector2 no-op as move direction.
            MappingController.SubscribeToValue(SubscribedValueType.Scroll, EmptyMoveDelegate);

            base.Open();
        }

        public override void Close()
        {
            // Checks the same flag as Open, so register and unregister stay paired only if the
            // flag does not change while the window is open.
            if (DoesBlockMovingOnKeyboard)
                MappingController.UnregisterMapping(m_MoveRotateMappings);

            MappingController.UnsubscribeToValue(SubscribedValueType.MoveDirection, EmptyMoveDelegate);
            MappingController.UnsubscribeToValue(SubscribedValueType.Scroll, EmptyMoveDelegate);

            base.Close();
        }

        protected override void OnInit()
        {
            base.OnInit();

            m_MoveRotateMappings = new MappingSet("SimpleWindow_MoveRotate",
                new Dictionary<InputAction, Action<InputKeyActionType>>()
                {
                    { InputAction.RotateLeft, EmptyDelegate },
                    { InputAction.RotateRight, EmptyDelegate },
                    { InputAction.Up, EmptyDelegate },
                    { InputAction.Down, EmptyDelegate },
                    { InputAction.Left, EmptyDelegate },
                    { InputAction.Right, EmptyDelegate },
                    { InputAction.MoveToCursor, EmptyDelegate },
                }
                );
        }
    }
}
