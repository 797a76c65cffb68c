// Laura's voice in her bunker (SideQuest-4): the walk-in triggers of the rooms that her monolog opens, whose lines
// she then speaks (LauraSayTrigger), and the bunker's loudspeakers, which after her emergency show each of her lines
// as a popup with its sound (LauraSpeaker). Their art is missing.
using SideQuest4;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void LauraVoice(TileTemplate tile)
        {
            // Past the hallway's and the recreation room's doors, three lines each.
            var hallway = WalkIn<LauraSayTrigger>(tile, "LauraSayTrigger", new Vector3(3f, 0f, 17f));
            Set(hallway, "m_Messages", new[] { "Dialog:S4Laura:LauraMessage18", "Dialog:S4Laura:LauraMessage19", "Dialog:S4Laura:LauraMessage20" });
            Set(hallway, "m_Emotions", new[] { LauraEmotion.Happiness, LauraEmotion.Pleasure, LauraEmotion.Concern });
            var recreation = WalkIn<LauraSayTrigger>(tile, "LauraSayTrigger", new Vector3(9f, 0f, 17f));
            Set(recreation, "m_Messages", new[] { "Dialog:S4Laura:LauraMessage21", "Dialog:S4Laura:LauraMessage22", "Dialog:S4Laura:LauraMessage23" });
            Set(recreation, "m_Emotions", new[] { LauraEmotion.Sadness, LauraEmotion.Concern, LauraEmotion.Concern });
            // The loudspeakers on the walls by the entry and the rooms; each adds its own sound when it starts.
            foreach (var at in new[] { new Vector3(0f, 2f, -10f), new Vector3(-9f, 2f, 10f), new Vector3(9f, 2f, 10f) })
            {
                var speaker = WorldObjects.AddTerminal<LauraSpeaker>(tile, "LauraSpeaker", at);
                speaker.gameObject.layer = LayerMask.NameToLayer("Default");
                Object.DestroyImmediate(speaker.GetComponent<Sound>());
            }
        }
    }
}
