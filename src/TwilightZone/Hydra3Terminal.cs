/*
 * Three-step power terminal. Performing in Active moves it to Error and performs again. In Error
 * it sets every linked generator Active and performs it, then moves to NonActive and performs
 * again. The Error visual enables the sentinel trigger object, and the NonActive visual loops an
 * online bubble.
 */
using UnityEngine;

namespace TwilightZone
{
    public class Hydra3Terminal : Terminal
    {
        [SerializeField] [Header("This")] private BoxCollider sentinelTrigger;
        [SerializeField] private ElectroGeneratorTerminal[] generators;
        
        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);
            OpenMap(3);

            AuthSetState(TerminalState.Error);
            AuthPerform();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubble("Dialog:M3ComplexEntrance:Hydra3Online", -1f);
        }

        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);

            // Each generator gets Active and a Perform with the same sender before this terminal
            // moves on.
            foreach (var generator in generators)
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
            // The sentinel trigger's object is enabled only by the Error visual.
            sentinelTrigger.gameObject.SetActive(true);
        }

        private void OpenMap(int p_Radius)
        {
            
        }
    }
}
