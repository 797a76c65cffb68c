/*
 * A terminal with a single state, Ready, which adds no behaviour of its own. Its public ShowPopup
 * forwards text and time unchanged to ShowPopupViaRpc, so callers outside the class can show timed
 * popups through this object.
 */
using System.Collections.Generic;


namespace M4Lab
{
    public class M4LabMegafon : NewTerminal
    {
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var readyState = new Ready(this);

                var result = new Dictionary<string, INewTerminalState>
                {
                    { readyState.Id, readyState },
                };

                return result;
            }
        }
        public void ShowPopup(string text, float time)
        {
            ShowPopupViaRpc(text, time);
        }

        private class Ready : NewTerminalState<M4LabMegafon>
        {
            public Ready(M4LabMegafon terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "Ready";
                }
            }
        }
    }
}
