// Laura's bunker's loudspeaker (SideQuest-4): the bunker's sound, whose source plays the signal every 5 s once Laura's
// emergency is broadcast. Its clip is missing.
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void LauraBunkerSound(TileTemplate tile)
        {
            GameObject sound = Obj("LauraBunkerSound", tile.transform);
            sound.transform.localPosition = new Vector3(0f, 3f, -10f);
            sound.AddComponent<AudioSource>();
            sound.AddComponent<SideQuest4.LauraBunkerSound>();
        }
    }
}
