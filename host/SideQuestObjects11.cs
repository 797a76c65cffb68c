// The mass grave's dark entities and ghost, and the complex's guard. In the flooded shelter (SideQuest-2): the zone that,
// walked into, raises two dark entities ("Smokeguy", which the generator's start sends away), and the zone in the hall
// behind the security door where the ghost shows, turned to the player. At the complex's entrance (TwilightZone-1, by
// the Hydra terminals): the dying ghoul Gabriel, whose monologue the players near him hear as subtitles. Their art is
// missing.
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // The dark entity's creature; by the Hydra terminals, the ghoul, whose subtitles reach the players within 6 m.
        static void RegisterComplexGuard(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Creatures", Smokeguy());
            TileTemplate zone = WorldPrefabs.TileOf(storage, "TwilightZone-1");
            var ghoul = WorldObjects.AddTerminal<GhoulmannTerminal>(zone, "Ghoulmann", new Vector3(0f, 0f, -22f));
            ghoul.gameObject.AddComponent<Ragdoll>();
            var subtitles = Obj("SubtitlesZone", ghoul.transform).AddComponent<SphereCollider>();
            subtitles.isTrigger = true;
            subtitles.radius = 6f;
            Set(ghoul, "m_SubtitlesZone", subtitles);
            Set(ghoul, "m_GhoulNameLocalizationKey", "Dialogue:Vapor:Mann_Name");
            FillTree(ghoul.gameObject);
        }

        // The dark entity: a creature that throws blobs (its animator's throw lets the blob go) and fades when it dies.
        static NetIdentity Smokeguy()
        {
            NetIdentity smokeguy = Creatures.Creature<SmokeguyCreature, SmokeguyCreatureControl>("Smokeguy");
            RuntimeAnimatorController controller = smokeguy.GetComponent<Animator>().runtimeAnimatorController;
            Animators.Events(Animators.State(controller, "Throw", 1f, "Throw"), (0.5f, "AnimatorThrowBlob", 0));
            Animators.State(controller, "Death", 1f, "Death");
            GameObject blob = EngineLoop.NewPrefab("SentinelBlob");
            blob.AddComponent<Rigidbody>().useGravity = false;
            blob.AddComponent<SphereCollider>().isTrigger = true;
            blob.AddComponent<Sound>();
            blob.AddComponent<AudioSource>();
            smokeguy.GetComponent<SmokeguyCreature>().blobPrefab = blob.AddComponent<SentinelBlobScript>();
            FillTree(blob);
            return smokeguy;
        }

        // The shelter's zones, on the default layer (the players pass through the usable layer): the dark entities rise
        // at the first and 6 m east of it, and the open door south of it slams shut; the ghost shows 6 m north of the
        // second.
        static void DarkEntities(TileTemplate tile, S2GeneratorScript generator)
        {
            var zone = new Vector3(4f, 6f, 4f);
            var spawner = EndingObjects.AsTrigger(WorldObjects.AddTerminal<S2DarkEntitySpawner>(tile, "S2DarkEntitySpawner", new Vector3(-8f, 0f, -4f)), zone);
            Set(spawner, "generator", generator);
            Set(spawner, "TrollDoor", Terminal<Door>(tile, "TrollDoor", new Vector3(-8f, 0f, -8f), TerminalState.Error));
            Transform destination = Obj("Destination", spawner.transform).transform;
            destination.localPosition = new Vector3(6f, 0f, 0f);
            Set(spawner, "Destination", destination);
            var ghost = EndingObjects.AsTrigger(WorldObjects.AddTerminal<S2GhostGenerator>(tile, "S2GhostGenerator", new Vector3(6f, 0f, 12f)), zone);
            ghost.destination = Obj("Destination", ghost.transform).transform;
            ghost.destination.localPosition = new Vector3(0f, 0f, 6f);
            ghost.ghostmodel = Obj("S2Ghost", ghost.transform);
            ghost.ghostmodel.SetActive(false);
        }
    }
}
