/*
 * Extends Terminal so that performing it active hides cmd1 and shows cmd2. While the state is
 * Active its popup is the convince-Laura text, and every other state uses the base popup.
 */
using UnityEngine;


namespace M4Lab
{
    public class LauraTerminal : Terminal
	{
        [Header("This")]
        [SerializeField] private GameObject cmd1;
        [SerializeField] private GameObject cmd2;

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            cmd1.SetActive(false);
            cmd2.SetActive(true);
        }

        public override string Popup
        {
            get {
                if (State != TerminalState.Active)
                    return base.Popup;
                else
                    return "Dialog:M3Final:ConvinceLaura_popup";
            }
        }
    }
}
