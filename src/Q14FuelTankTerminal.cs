/*
 * A one-time fuel tank pickup: using it in OnTheGround reports the next incomplete fuel task to
 * the quest system and moves it to PickedUp. Entering PickedUp removes the terminal.
 */
using System.Collections.Generic;
using KeyValueStorage;
using Transport;
using UnityEngine;

public class Q14FuelTankTerminal : NewTerminal
{
    #region Состояния и их свойства

    public INewTerminalState OnTheGroundState { get { return GetStateById("OnTheGround"); } }
    public INewTerminalState PickedUpState { get { return GetStateById("PickedUp"); } }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
    {
        get
        {
            var onTheGround = new OnTheGround(this);
            var pickedUp = new PickedUp(this);

            return new Dictionary<string, INewTerminalState>
            {
                { onTheGround.Id, onTheGround },
                { pickedUp.Id, pickedUp }
            };
        }
    }

    #endregion

    private int LastIncompleteTask()
    {
        // Returns the lowest i from 1 to 3 whose task S14Task2-i is not complete, or -1 when all
        // three are done. For example, with 2-1 done and 2-2 not done, it returns 2.
        for (int i = 1; i <= 3; ++i)
            if (!Locator.QuestSystem.IsTaskCompleted("S14Car", "S14Task2-" + i))
                return i;

        return -1;
    }

    #region Состояния

    private class OnTheGround : NewTerminalState<Q14FuelTankTerminal>
    {
        public OnTheGround(Q14FuelTankTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "OnTheGround"; } }

        public override void AuthPerformState(UID sender)
        {
            base.AuthPerformState(sender);

            var i = Terminal.LastIncompleteTask();

            // The extra thought goes only to the picking player, and only when no fuel task is
            // done and S14Task1 is also incomplete.
            if (i == 1 && !Terminal.Locator.QuestSystem.IsTaskCompleted("S14Car", "S14Task1"))
                Terminal.SendCommand(new ThinkCmdMsg { Receiver = (uint)sender, ThinkId = "S14FirstFuelTank" });

            // The event name carries the index: "Q14FuelTank02" for i = 2, and "Q14FuelTank0-1"
            // when all tasks are already done.
            Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("Q14FuelTank0" + i));

            Terminal.AuthSetState(Terminal.PickedUpState);
        }
    }

    private class PickedUp : NewTerminalState<Q14FuelTankTerminal>
    {
        public PickedUp(Q14FuelTankTerminal terminal)
            : base(terminal)
        { }

        public override string Id { get { return "PickedUp"; } }

        public override void AuthEnterState()
        {
            base.AuthEnterState();
            Terminal.Remove();
        }
    }

    #endregion
}
