/*
 * Two-step generator socket that powers a gate terminal. Performing it in Error moves it to
 * NonActive. Performing it in NonActive sets the linked gate terminal Active, moves itself to
 * Active and performs again. Each visual step shows a slot object and turns off its light.
 */
using UnityEngine;

namespace Hub
{
    public class HubGateGeneratorsTerminal : Terminal
    {
        [SerializeField]
        [Header("this")]
        private HubGateTerminal gateTerminal;

        [SerializeField] private GameObject slot1;
        [SerializeField] private GameObject slot2;
        [SerializeField] private Light light1;
        [SerializeField] private Light light2;


        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);
            
            AuthSetState(TerminalState.NonActive);
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            slot1.SetActive(true);
            light1.enabled = false;
        }

        protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformNonActive(sender);

            // The gate terminal is set Active before this terminal changes its own state and
            // performs again.
            gateTerminal.SendSetStateCmd(TerminalState.Active);
            
            AuthSetState(TerminalState.Active);
            AuthPerform();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            slot2.SetActive(true);
            light2.enabled = false;
        }
    }
}
