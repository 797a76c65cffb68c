// The laboratory and the four endings: the "Laboratory" tile (the teleporter's terminal, the crystal's holder, the
// generators' and the Laura disk's terminals, at the place where the lab's door lets the player in), the four
// "Ending-n" tiles with what each ending's code reads, the quest items that repair the teleporter's parts, and the
// windows of the teleporter (its yes/no question, the black screen, the final window). Their art is missing.
using System.Collections.Generic;
using BrandNewUI;
using M4Lab;
using NetObjects;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class EndingObjects
    {
        // Where FinalLaboratorySystem puts a player that comes through the lab's door (24 m west, 17 m south of the
        // lab's centre); the teleporter and its parts stand around it.
        static readonly Vector3 LabArrival = new Vector3(-24f, 0f, -17f);

        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", QuestItem("PortalCrystalSample"), QuestItem("Floppydisk"),
                QuestItem("LauraDiskIntellect"), QuestItem("LaboratoryKeyCard"));
            WorldPrefabs.AddToGroup(storage, "Tiles", Laboratory(), EndingOne(), EndingTwo(), EndingThree(), EndingFour());
            foreach (NetIdentity character in WorldPrefabs.Group(storage, "Players"))
                CharacterParts(character.GetComponent<Player>());
        }

        // What the endings read of a character: its breath's particles, its body (kinematic until the first ending
        // lets it float) and ragdoll, the teleporter's effect with its animator.
        static void CharacterParts(Player player)
        {
            new GameObject("Dihanie", typeof(ParticleSystem)).transform.SetParent(player.transform, false);
            player.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            player.gameObject.AddComponent<Ragdoll>();
            var fx = (GameObject)typeof(Player).GetField("m_TeleporterFXParticles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(player);
            if (fx.GetComponent<Animator>() == null)
                fx.AddComponent<Animator>();
        }

        // A quest item that lies in the world until a player picks it up (into the quest items, not the inventory).
        internal static NetIdentity QuestItem(string id)
        {
            NetIdentity item = WorldPrefabs.Item(id, ItemType.Quest);
            item.gameObject.layer = LayerMask.NameToLayer("Usable");
            item.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            item.gameObject.AddComponent<ItemUsable>();
            return item;
        }

        static TileTemplate Tile(string id) => WorldPrefabs.Tile(id, TileType.Custom).GetComponent<TileTemplate>();

        static T Usable<T>(TileTemplate tile, string name, Vector3 at) where T : Component => Usable(WorldObjects.AddTerminal<T>(tile, name, at));

        static T Usable<T>(T usable) where T : Component
        {
            usable.gameObject.layer = LayerMask.NameToLayer("Usable");
            usable.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            // On the map as a place (a map object of the default type would be a player's icon).
            Set(usable.gameObject.AddComponent<MapObject>(), "m_MapObjectType", MapObjectType.PointOfInterest);
            return usable;
        }

        // A trigger box on the tile that the player walks or falls into (tall: the player lands from above).
        static T Trigger<T>(TileTemplate tile, string name, Vector3 at, Vector3 size) where T : Component =>
            AsTrigger(WorldObjects.AddTerminal<T>(tile, name, at), size);

        // On the default layer: the players pass through the usable layer (the layer matrix) and would never enter it.
        internal static T AsTrigger<T>(T trigger, Vector3 size) where T : Component
        {
            trigger.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = trigger.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            return trigger;
        }

        static Component Internal(TileTemplate tile, string gameType, string name, Vector3 at) =>
            (Component)typeof(WorldObjects).GetMethod("AddTerminal", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .MakeGenericMethod(GameType(gameType)).Invoke(null, new object[] { tile, name, at });

        static NetIdentity Finish(TileTemplate tile)
        {
            FillTree(tile.gameObject);
            return tile.GetComponent<NetIdentity>();
        }

        // The lab: its door; the teleporter 3 m north of the arrival, its three parts west, east and south of it.
        static NetIdentity Laboratory()
        {
            TileTemplate lab = Tile("Laboratory");
            // The complex's door, 20 m north of the centre: a holder of the key card is let in beside the teleporter.
            Usable<TwilightZone.DoorLabTerminal>(lab, "DoorLabTerminal", new Vector3(0f, 0f, 20f));
            Trigger<M4Lab.LaboratoryUITrigger>(lab, "LaboratoryUITrigger", LabArrival, new Vector3(6f, 6f, 6f));
            Usable<TeleportTerminal>(lab, "TeleportTerminal", LabArrival + new Vector3(0f, 0f, 3f));
            Usable<CrystalTerminal>(lab, "CrystalTerminal", LabArrival + new Vector3(-3f, 0f, 0f));
            var generator = Usable<GeneratorTerminal>(lab, "GeneratorTerminal", LabArrival + new Vector3(3f, 0f, 0f));
            var glow = Obj("GenEmis", generator.transform).AddComponent<MeshRenderer>();
            glow.sharedMaterials = new[] { new Material((Shader)null) };
            Set(generator, "genEmis", glow);
            var laura = Usable<LauraDiskHolderTerminal>(lab, "LauraDiskHolderTerminal", LabArrival + new Vector3(0f, 0f, -3f));
            // The turret that Laura's disk gives to the player who installs it.
            var turret = WorldObjects.AddTerminal<TurretFinal>(lab, "TurretFinal", LabArrival + new Vector3(0f, 0f, -8f));
            SideQuestObjects.Barrels(turret);
            Set(laura, "turret", turret);
            return Finish(lab);
        }

        // Ending 1 (no part repaired): the player lands in the open and floats away.
        static NetIdentity EndingOne()
        {
            TileTemplate tile = Tile("Ending-1");
            Trigger<Ending1>(tile, "Ending1", Vector3.zero, new Vector3(8f, 30f, 8f));
            return Finish(tile);
        }

        // Ending 2: the player lands 15 m south of the centre, before the tower's terminal; its door lets into the
        // walk that slows the player.
        static NetIdentity EndingTwo()
        {
            TileTemplate tile = Tile("Ending-2");
            // The ending's classes are internal to the game: added by their names.
            var terminal = Usable((Terminal)Internal(tile, "EndingTwoTerminal", "EndingTwoTerminal", new Vector3(2f, 0f, -13.5f)));
            Set(terminal, "m_State", TerminalState.Active);
            Set(terminal, "TerminalNameKey", "Terminal:EndingTwo");
            Buildables.SeesUsables(terminal);
            var walk = AsTrigger(Internal(tile, "EndingTwo", "EndingTwoWalk", new Vector3(2f, 0f, -8f)), new Vector3(4f, 4f, 6f));
            Set(terminal, "walkCollider", walk.GetComponent<BoxCollider>());
            GameObject holder = Obj("CameraHolder", terminal.transform);
            holder.AddComponent<Animator>();
            holder.SetActive(false);
            Set(terminal, "cameraHolder", holder.transform);
            Set(terminal, "towerLights", new[] { Obj("TowerLight", terminal.transform).AddComponent<Light>() });
            return Finish(tile);
        }

        // Ending 3: the player lands 10 m north of the centre, where a father and his son wait.
        static NetIdentity EndingThree()
        {
            TileTemplate tile = Tile("Ending-3");
            var ending = Trigger<Ending3>(tile, "Ending3", new Vector3(0f, 0f, 10f), new Vector3(8f, 30f, 8f));
            ending.sonAndFather = Obj("SonAndFather", ending.transform).AddComponent<Animator>();
            ending.cameraHolder = Obj("CameraHolder", ending.transform).transform;
            // Who speaks: the popups of the father, the son and the player.
            ending.dad = WorldObjects.AddTerminal<M4LabMegafon>(tile, "Dad", new Vector3(-2f, 0f, 14f));
            ending.son = WorldObjects.AddTerminal<M4LabMegafon>(tile, "Son", new Vector3(2f, 0f, 14f));
            ending.player = WorldObjects.AddTerminal<M4LabMegafon>(tile, "PlayerSpeech", new Vector3(0f, 2f, 10f));
            return Finish(tile);
        }

        // Ending 4: the player lands at the centre, in the back of a pick-up: a seat for each client, its blinking
        // lights.
        static NetIdentity EndingFour()
        {
            TileTemplate tile = Tile("Ending-4");
            var ending = Trigger<global::EndingFour>(tile, "EndingFour", Vector3.zero, new Vector3(8f, 30f, 8f));
            ending.gameObject.AddComponent<Animator>();
            ending.places = new List<Transform>();
            for (int i = 0; i < 4; i++)
            {
                GameObject place = Obj("Place" + i, ending.transform);
                place.transform.localPosition = new Vector3(i - 1.5f, 0f, 0f);
                ending.places.Add(place.transform);
            }
            ending.blur = ending.gameObject.AddComponent<Colorful.GaussianBlur>();
            ending.RoofLights = Lights(ending.transform, "RoofLight", 2);
            ending.Signalka = Lights(ending.transform, "Signal", 5);
            return Finish(tile);
        }

        static Light[] Lights(Transform parent, string name, int count)
        {
            var lights = new Light[count];
            for (int i = 0; i < count; i++)
                lights[i] = Obj(name + i, parent).AddComponent<Light>();
            return lights;
        }

        // The teleporter's question: Yes starts it, No closes.
        public static MovementableSimpleWindow TeleporterWindow()
        {
            var window = Windows.Window<ObjectWindow>("LaboratoryTeleporterWindow");
            var question = window.gameObject.AddComponent<LaboratoryTeleporterWindow>();
            window.gameObject.AddComponent<CustomSelectableRoot>();
            MenuScenes.Label(window.transform, "Title", "Dialog:M3Final:StartTeleportation_question");
            Set(question, "m_YesButton", MenuScenes.Button(window.transform, "YesButton", "BrandNewUI.OutlineSelectable", "Simple:Yes"));
            Set(question, "m_NoButton", MenuScenes.Button(window.transform, "NoButton", "BrandNewUI.OutlineSelectable", "Simple:No"));
            return Windows.Finish(question.GetComponent<MovementableSimpleWindow>());
        }

        public static MovementableSimpleWindow BlackScreen()
        {
            var window = Windows.Window<BrandNewUI.BlackScreen>("BlackScreen");
            window.gameObject.AddComponent<Image>().color = Color.clear;
            return Windows.Finish(window);
        }

        // The window over the ending: it keeps the player's moves and actions while the ending plays.
        public static MovementableSimpleWindow FinalTeleport()
        {
            var window = Windows.Window<MovementableSimpleWindow>("FinalTeleportWindow");
            window.gameObject.AddComponent<FinalTeleportWindow>();
            return Windows.Finish(window);
        }
    }
}
