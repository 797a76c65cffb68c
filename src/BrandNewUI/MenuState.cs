/*
 * Pairs a menu state code with actions keyed by StateActionType; Invoke runs the action registered
 * for a type and silently does nothing when none is registered.
 */
using System;
using System.Collections.Generic;

namespace BrandNewUI
{
    public class MenuState
    {
        public readonly MenuStateCode StateCode = MenuStateCode.None;

        public readonly Dictionary<StateActionType, Action> Actions = new Dictionary<StateActionType, Action>();

        public MenuState(MenuStateCode stateCode, Dictionary<StateActionType, Action> actions)
        {
            StateCode = stateCode;
            Actions = actions;
        }

        public void Invoke(StateActionType action)
        {
            if (Actions.ContainsKey(action))
                Actions[action]();
        }
    }
}
