/*
 * Kills either the local player or creatures found in the scene. "kill me" makes a living local
 * player die and then closes the chat after a short delay. "kill all" kills every creature that is
 * not already dead, and any other word kills only the creatures whose id equals it.
 */
using System.Collections;
using BrandNewUI;
using UnityEngine;

internal class KillCommand : ConsoleCommand
{
    public override string Description => "kill <all|id> - kill all or <id> creatures around the player";

    public KillCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        Player player = console.LocalPlayer;
        string text = param[1];
        // When the player is already dead, "me" falls through to the creature loop and only
        // matches creatures whose id is "me".
        if (text == "me" && !player.Dead)
        {
            player.CommandDie();
            JobMaker.jobMaker.StartCoroutine(HideChatHack());
            return;
        }
        // Searches every active Creature in the scene, not only those near the player, whatever
        // the description says.
        Creature[] array = Object.FindObjectsOfType<Creature>();
        foreach (Creature creature in array)
        {
            if (!creature.Dead && (text == "all" || creature.id == text))
            {
                creature.CommandDie();
            }
        }
    }

    private IEnumerator HideChatHack()
    {
        // The 0.1 s wait lets the death take effect before the chat window is looked up; the
        // null-conditional call skips closing when no ChatWindow exists.
        yield return new WaitForSeconds(0.1f);
        Object.FindObjectOfType<ChatWindow>()?.CloseChatTrhoughConsole();
    }
}
