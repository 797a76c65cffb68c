/*
 * Console command that completes the local player's tracked quest step when it is a Trigger step,
 * by notifying the quest system of that step's event as if the player raised it.
 */
using NetObjects;

internal class CctCommand : ConsoleCommand
{
    public CctCommand(IConsole console) : base(console)
    {
    }

    public override string Description
    {
        get { return "cct - completes current quest task"; }
    }

    public override void Perform(string[] param)
    {
        var qs = console.LocalPlayer.QuestSystem;
        var currentStep = qs.TrackedQuest?.GetCurrentStep();

        if (currentStep != null)
        {
            if (currentStep is QuestStep.Trigger trigger)
            {
                qs.NotifyEvent(trigger.Event, console.LocalPlayer.UID);
            }
        }
    }
}
