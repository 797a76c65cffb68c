/*
 * Plays a guitar clip picked by a random terminal state on each use. AuthPerform first sets one of
 * four states at random and then runs the base perform. Each state's visual override keeps the
 * base visuals and adds its own clip, so the four states give four different sounds.
 */
using System;
using UnityEngine;

namespace Hub
{
    public class HubGuitar : Terminal
    {
        private TerminalState RandomState()
        {
            // Unity's integer Random.Range excludes its upper bound, so this draws 1 to 4 with
            // equal odds, one per state. The default branch, which keeps the current State, is not
            // reached.
            switch (UnityEngine.Random.Range(1, 5))
            {
                case 1:
                    return TerminalState.Active;
                case 2:
                    return TerminalState.NonActive;
                case 3:
                    return TerminalState.Error;
                case 4:
                    return TerminalState.Broken;
                default:
                    return this.State;
            }
        }

        public override void AuthPerform(KeyValueStorage.UID sender)
        {
            this.AuthSetState(RandomState());
            base.AuthPerform(sender);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            Sound.CmdPlay("guitar_1", 15f, true, false);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            Sound.CmdPlay("guitar_2", 15f, true, false);
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            Sound.CmdPlay("guitar_3", 15f, true, false);
        }

        protected override void VisualPerformBroken(KeyValueStorage.UID sender)
        {
            base.VisualPerformBroken(sender);
            Sound.CmdPlay("guitar_4", 15f, true, false);
        }
    }
}
