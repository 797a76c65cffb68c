/*
 * A generator switch: any interaction while it is in PowerOff turns it on. On the authority,
 * entering PowerOn plays the start sound, sets the linked terminal and both doors to Active and
 * the storage terminal to Error, and turns off all their popups. Visually it lights the lamps,
 * hides the mind trigger and starts the running loop one second later. A state update repeats the
 * visual setup, and interacting while the generator is on shows a restart popup.
 */
using System.Collections;
using System.Collections.Generic;
using KeyValueStorage;
using UnityEngine;

public class Q14GeneatorTerminal : NewTerminal
{
    #region Состояния и их свойства

    public INewTerminalState PowerOffState { get { return GetStateById("PowerOff"); } }
    public INewTerminalState PowerOnState { get { return GetStateById("PowerOn"); } }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
    {
        get
        {
            var powerOff = new PowerOff(this);
            var powerOn = new PowerOn(this);

            return new Dictionary<string, INewTerminalState>
            {
                { powerOff.Id, powerOff },
                { powerOn.Id, powerOn }
            };
        }
    }

    #endregion

    [SerializeField] private Terminal otherTerminal;
    [SerializeField] private Q14SkladTerminal sklad;
    [SerializeField] private TerminalDoor doorFront;
    [SerializeField] private TerminalDoor doorBack;
    [SerializeField] private Light[] lights;
    [SerializeField] private Collider MindTrigger;

    #region Зацикленные звуки

    /// <summary>
    /// The sound key that GeneratorLoop plays on loop.
    /// </summary>
    const string generatorLoop = "GeneratorWork";

    #endregion

    #region Состояния

    private class PowerOff : NewTerminalState<Q14GeneatorTerminal>
    {
        public PowerOff(Q14GeneatorTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "PowerOff"; } }

        public override void AuthPerformState(UID sender)
        {
            base.AuthPerformState(sender);

            Terminal.AuthSetState(Terminal.PowerOnState);
        }
    }

    private class PowerOn : NewTerminalState<Q14GeneatorTerminal>
    {
        public PowerOn(Q14GeneatorTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "PowerOn"; } }

        public override void AuthEnterState()
        {
            base.AuthEnterState();

            Terminal.Sound.CmdPlay("GeneratorOn", 15f);

            Terminal.otherTerminal.SendSetStateCmd(TerminalState.Active);
            // The storage terminal gets Error rather than Active; its VisualPerformError override
            // shows the locked-other-side bubble.
            Terminal.sklad.SendSetStateCmd(TerminalState.Error);
            Terminal.doorFront.SendSetStateCmd(TerminalState.Active);
            Terminal.doorBack.SendSetStateCmd(TerminalState.Active);
            Terminal.otherTerminal.DisablePopup();
            Terminal.sklad.DisablePopup();
            Terminal.doorFront.DisablePopup();
            Terminal.doorBack.DisablePopup();
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();

            foreach (var light in Terminal.lights)
                light.gameObject.SetActive(true);

            Terminal.MindTrigger.gameObject.SetActive(false);

            Terminal.StartCoroutine(Terminal.GeneratorLoop());
        }

        public override void UpdateVisualState()
        {
            // Repeats the entry visuals so that a state update shows the same lamps, hidden
            // trigger and sound loop.
            base.UpdateVisualState();

            foreach (var light in Terminal.lights)
                light.gameObject.SetActive(true);

            Terminal.MindTrigger.gameObject.SetActive(false);

            Terminal.StartCoroutine(Terminal.GeneratorLoop());
        }

        public override void VisualPerformState(UID sender)
        {
            base.VisualPerformState(sender);

            Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:GeneratorRestarted", 1.5f);
        }
    }

    #endregion

    #region Методы и корутины

    private IEnumerator GeneratorLoop()
    {
        // Waits one second after the visual entry before the loop starts.
        yield return new WaitForSeconds(1);
        Sound.CmdLoop(generatorLoop, 15f);
    }

    #endregion
}
