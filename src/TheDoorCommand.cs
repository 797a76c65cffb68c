/*
 * Command "door" that ignores its arguments and sends six custom quest events to the local
 * player's quest system. They are fixed ids from "S11ActivateServer-6" down to
 * "S11ActivateServer-1", sent in that order.
 */
using UnityEngine;

public class TheDoorCommand : ConsoleCommand
{
    public TheDoorCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "door - pass find key events to quest system"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-6"));
        console.LocalPlayer.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-5"));
        console.LocalPlayer.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-4"));
        console.LocalPlayer.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-3"));
        console.LocalPlayer.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-2"));
        console.LocalPlayer.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-1"));
    }
}
