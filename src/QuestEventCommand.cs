/*
 * Command "qvt" that builds one QuestEvent from the console arguments and hands it to the local
 * player's quest system. param[1] picks the event kind and param[2] supplies its value. Only
 * "levelup" needs no value. Problems are raised as exceptions rather than printed: a missing event
 * type, an unknown type, or a missing value.
 */
using System;
using UnityEngine;

public class QuestEventCommand : ConsoleCommand
{
    public override string Description
    {
        get { return "qvt <event> [<value>] - pass event to quest system"; }
    }

    public QuestEventCommand(IConsole console) : base(console) {}

    public override void Perform(string[] param)
    {
        // With only the command name present, there is no event type to switch on.
        if (param.Length == 1)
        {
            throw new Exception("Event type was not provided");
        }

        QuestEvent questEvent;
        try
        {
            switch (param[1])
            {
                case "custom":
                    questEvent = new QuestEvent.Custom(param[2]);
                    break;
                case "pickup":
                    questEvent = new QuestEvent.PickUp(param[2]);
                    break;
                case "reach":
                    // Reach events are always built with both numeric arguments set to 0.
                    questEvent = new QuestEvent.Reach(param[2], 0f, 0f);
                    break;
                case "levelup":
                    questEvent = new QuestEvent.LevelUp();
                    break;
                case "kill":
                    questEvent = new QuestEvent.Kill(param[2]);
                    break;
                case "build":
                    questEvent = new QuestEvent.Build(param[2]);
                    break;
                case "research":
                    questEvent = new QuestEvent.Research(param[2]);
                    break;
                case "craft":
                    questEvent = new QuestEvent.Craft(param[2]);
                    break;
                case "drop":
                    questEvent = new QuestEvent.Drop(param[2]);
                    break;
                case "complete":
                    questEvent = new QuestEvent.CompleteQuest(param[2]);
                    break;
                case "use":
                    questEvent = new QuestEvent.Use(param[2]);
                    break;
                case "collect":
                    questEvent = new QuestEvent.Collect(param[2]);
                    break;
                case "equip":
                    questEvent = new QuestEvent.Equip(param[2]);
                    break;
                case "roast":
                    questEvent = new QuestEvent.Roast(param[2]);
                    break;
                default:
                    // Thrown inside the try block but not caught there, because the catch handles
                    // only IndexOutOfRangeException.
                    throw new Exception("Unknown event type");
            }
        }
        catch (IndexOutOfRangeException)
        {
            // Reading param[2] past the end of the array lands here and names the event. For
            // example, "qvt kill" gives "Value for event 'kill' was not provided".
            throw new Exception(
                String.Format("Value for event '{0}' was not provided", param[1]));
        }
        // Reached only after a switch case succeeds, so questEvent is always assigned at this
        // point.
        console.LocalPlayer.QuestSystem.NotifyEvent(questEvent);
    }
}
