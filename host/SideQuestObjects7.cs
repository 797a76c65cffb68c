// The door's town (S11TheDoor), beside its camera: the gates' terminal that opens the town's gate and the six servers
// whose data the quest collects. Their art is missing.
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterTheDoor(PrefabStorage storage)
        {
        }

        // On the camera's tile (the servers tell the quest that tile is reached): the gates' terminal and the gate behind
        // it, and the six servers in a row south of the camera.
        static void TheDoorTown(TileTemplate tile)
        {
            var gates = Terminal<SideQuest11.GatesTerminal>(tile, "GatesTerminal", new Vector3(-6f, 0f, 4f), TerminalState.Active);
            Set(gates, "gate", Terminal<Door>(tile, "TownGate", new Vector3(-6f, 0f, 8f), TerminalState.NonActive));
            for (int i = 1; i <= 6; i++)
                Terminal<SideQuest11.ServerTerminal>(tile, "ServerTerminal" + i, new Vector3(-15f + 4f * i, 0f, -8f), TerminalState.NonActive);
        }
    }
}
