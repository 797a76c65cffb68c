/*
 * Power terminal that runs through Active, Error and NonActive in turn. Performing in Active moves
 * it to Error and performs again. Error activates and performs each generator in electricity, then
 * moves to NonActive and performs again. The Error visual enables the sentinel trigger, and the
 * NonActive visual loops the power station text.
 */
using UnityEngine;

namespace TwilightZone
{
    public class Hydra3Terminal2 : Terminal
    {
        [Header("This")]
        [SerializeField] private BoxCollider sentinelTrigger;
        [SerializeField] private ElectroGeneratorTerminal[] electricity;


        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            // AuthPerform follows the state change here, just as it does at the end of the Error
            // handler.
            AuthSetState(TerminalState.Error);
            AuthPerform();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubble("Dialog:M3MilitaryTown:Powerstation_text", -1f);
        }
        
        

        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);

            // Each generator is set Active and performed with the sender before this terminal goes
            // NonActive.
            foreach (var generator in electricity)
            {
                generator.SendSetStateCmd(TerminalState.Active);
                generator.Perform(sender);
            }
            AuthSetState(TerminalState.NonActive);
            AuthPerform();
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            sentinelTrigger.gameObject.SetActive(true);
        }
    }
}
