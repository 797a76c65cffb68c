// The submarine's part of the world (S17Submarine): its tile ("SideQuest-17") with the captain's note, the power
// generator, the periscope, the torpedo tube and the blockade before the cave; the periscope's window and the captain's
// note window. Their art is missing.
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // The submarine's tile and its key (a quest item that lies on the tile).
        static void RegisterSubmarine(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest17());
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("SubmarineKey"));
        }

        // The submarine: the captain's note tells of it; the generator, fed a generator (a quest item, lying on the tile),
        // powers the periscope and the torpedo tube; the periscope, turned in its window until its yaw is within the
        // target's window (112 to 128 degrees), locks the target; the tube, with the submarine's key, fires the torpedo at
        // the blockade before the cave.
        static NetIdentity SideQuest17()
        {
            TileTemplate tile = Tile("SideQuest-17");
            Lying(tile, "GeneratorMainQuest", new Vector3(-3f, 0f, 0f));
            Lying(tile, "SubmarineKey", new Vector3(3f, 0f, 0f));
            var blockade = WorldObjects.AddTerminal<Q17CaveBlockade>(tile, "CaveBlockade", new Vector3(0f, 0f, 20f));
            blockade.gameObject.layer = LayerMask.NameToLayer("Default");
            blockade.GetComponent<BoxCollider>().size = new Vector3(6f, 3f, 1f);
            // The players in the submarine and before the blockade think of the torpedo's hit.
            var mind = Obj("MindCollder", blockade.transform).AddComponent<BoxCollider>();
            mind.isTrigger = true;
            mind.center = new Vector3(0f, 0f, -10f);
            mind.size = new Vector3(30f, 6f, 40f);
            Set(blockade, "m_MindCollder", mind);

            var note = Usable<Q17CaptainNote>(tile, "Q17CaptainNote", new Vector3(-6f, 0f, 4f));
            Set(note, "m_CaveBlockade", blockade);
            Set(note, "m_MessageID", "Note:S17CaptainNote");

            var periscope = Usable<Q17Periscope>(tile, "Q17Periscope", new Vector3(0f, 0f, 4f));
            // Its head looks east, short of the target.
            Transform head = Obj("PeriscopeHead", periscope.transform).transform;
            head.localRotation = Quaternion.Euler(0f, 90f, 0f);
            Set(periscope, "m_PeriscopeHead", head);

            var torpedo = Usable<Q17TorpedoTerminal>(tile, "Q17TorpedoTerminal", new Vector3(3f, 0f, 4f));
            Set(torpedo, "m_Periscope", periscope);
            Set(torpedo, "m_CaveBlockade", blockade);

            var generator = Usable<Q17PowerGenerator>(tile, "Q17PowerGenerator", new Vector3(-3f, 0f, 4f));
            Set(generator, "m_Periscope", periscope);
            Set(generator, "m_TorpedoTerminal", torpedo);
            Set(generator, "m_WasRestartedKey", "Dialog:S17Submarine:GeneratorRestarted");
            Set(generator, "m_AlreadyRestartedKey", "Dialog:S17Submarine:GeneratorAlreadyRestarted");
            return Finish(tile);
        }

        // A terminal of the submarine, on the map as a side quest's place titled by its quest, with its hint ("Terminal:"
        // and its name).
        static T Usable<T>(TileTemplate tile, string name, Vector3 at) where T : Component
        {
            T usable = Place(tile, WorldObjects.AddTerminal<T>(tile, name, at));
            Set(usable, "m_HintText", "Terminal:" + name);
            return usable;
        }

        // The periscope's window: its aim, green while the periscope looks at the target; A and D turn it.
        public static MovementableSimpleWindow PeriscopeWindow()
        {
            var window = Windows.Window<ObjectWindow>("PeriscopeWindow");
            var view = window.gameObject.AddComponent<BrandNewUI.PeriscopeWindow>();
            Set(view, "m_Aim", Obj("Aim", window.transform).AddComponent<UnityEngine.UI.Image>());
            MenuScenes.Label(window.transform, "Title", "Interface:Periscope");
            return Windows.Finish(window);
        }

        // The captain's note window: the note window, whose closing makes the player think of the captain's words.
        public static MovementableSimpleWindow CaptainNoteWindow()
        {
            var window = Windows.Window<ObjectWindow>("Q17CaptainNoteWindow");
            var view = window.gameObject.AddComponent<Q17CaptainNoteWindow>();
            Set(view, "m_TitleText", MenuScenes.Label(window.transform, "Title", "", true));
            Set(view, "m_MainText", MenuScenes.Label(window.transform, "Text", "", true));
            Set(view, "m_BubbleId", "Mind:Submarine:CaptainNote");
            return Windows.Finish(window);
        }
    }
}
