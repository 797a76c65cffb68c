// More of the side quests' part of the world: the dark matter lab's timer (SideQuest-8), the notebook and the tape
// recorder of the lost friend's camp (SideQuest-9), the hub's gate, the Twilight zone's military town with Laura's
// chat on its screen and the sentinel's cut scene beyond the bridge gates.
// Their art is missing.
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        static void RegisterStoryTiles(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest8(), SideQuest9(), TwilightZone());
            WorldPrefabs.AddToGroup(storage, "Items", EndingObjects.QuestItem("KeyCardVapor3B"));
            HubGate(storage);
            SentinelCutScene(storage);
        }

        // A trigger box of that size around the object, on the default layer: the players in it hear its speech.
        static BoxCollider Area(Component owner, float size)
        {
            var area = Obj("SubtitlesArea", owner.transform).AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(size, 6f, size);
            return area;
        }

        // The dark matter lab (S8DarkMatter): the main door's terminal opens the lab (its side doors shut, the dark
        // matter comes on, the lights go out); the central terminal, with the floppy disk that lies in the hall, opens the
        // side doors and starts the timer, which counts down on the megaphone and in the subtitles; at its end the hall's
        // dark matter comes on, the main door shuts for a day and the quest is done.
        static NetIdentity SideQuest8()
        {
            TileTemplate tile = Tile("SideQuest-8");
            Lying(tile, "Floppydisk", new Vector3(0f, 0f, -6f));
            var doors = WorldObjects.AddTerminal<Q8MainDoorTerminal>(tile, "MainDoorTerminal", new Vector3(-6f, 0f, 4f));
            var central = WorldObjects.AddTerminal<Q8CentralTerminal>(tile, "CentralTerminal", new Vector3(0f, 0f, 4f));
            var timer = WorldObjects.AddTerminal<SideQuest8.TimerDM>(tile, "TimerDM", new Vector3(6f, 0f, 4f));
            var lights = Terminal<SideQuest8.LightController>(tile, "LightController", new Vector3(6f, 0f, 12f), TerminalState.Active);
            Set(timer, "_time", 10f);
            Set(timer, "m_SubtitlesArea", Area(timer, 30f));
            Set(timer, "m_Megafones", new[] { WorldObjects.AddTerminal<M4Lab.M4LabMegafon>(tile, "Megafon", new Vector3(6f, 3f, 8f)) });
            Set(timer, "_hallDarkMatter", WorldObjects.AddTerminal<DarkMatter>(tile, "HallDarkMatter", new Vector3(0f, 0f, -12f)));
            Set(timer, "m_MainDoorTerminal", doors);
            string[] fields = { "m_MainDoor", "m_RightDoor", "m_LeftDoor", "m_RightDarkMatter", "m_LeftDarkMatter", "m_CenterDarkMatter" };
            var parts = new Component[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                var at = new Vector3(-10f + 4f * i, 0f, 16f);
                parts[i] = i < 3 ? (Component)Terminal<Door>(tile, ObjectName(fields[i]), at, TerminalState.NonActive)
                    : WorldObjects.AddTerminal<DarkMatter>(tile, ObjectName(fields[i]), at);
                Set(doors, fields[i], parts[i]);
            }
            Set(doors, "m_EnemySpawner", WorldObjects.AddTerminal<EnemySpawner>(tile, "EnemySpawner", new Vector3(-10f, 0f, 20f)));
            Set(doors, "m_LightController", lights);
            Set(doors, "m_CentralTerminal", central);
            Set(central, "m_RightDoor", parts[1]);
            Set(central, "m_LeftDoor", parts[2]);
            Set(central, "m_TimerDM", timer);
            Set(central, "m_LightController", lights);
            DarkMatterLamp(tile);
            return Finish(tile);
        }

        // The lost friend's camp (S910YOW): the notebook's terminal opens its note and tells the quest; the tape
        // recorder plays its record as popups and as subtitles to the players near it.
        static NetIdentity SideQuest9()
        {
            TileTemplate tile = Tile("SideQuest-9");
            var notebook = Terminal<SideQuest9.TerminalNotebook>(tile, "TerminalNotebook", new Vector3(0f, 0f, 4f), TerminalState.Active);
            Set(notebook, "m_DependecyType", TaskDependency.DependencyType.QuestEvent);
            Set(notebook, "m_QuestID", "S9NotebookRead");
            Set(notebook, "m_WindowMessageID", "Dialog:S910YOW:Notebook");
            Set(notebook, "m_Popup", "Dialog:S910YOW:NotebookTitle");
            var recorder = WorldObjects.AddTerminal<TapeRecorderTerminal>(tile, "TapeRecorder", new Vector3(6f, 0f, 4f));
            Set(recorder, "m_SubtitlesZone", Area(recorder, 20f));
            Set(recorder, "m_RecorderTranscript", new[]
            {
                new PhraseWithSubtitles { SpeakerName = "Dialog:S910YOW:Speaker", Text = "Dialog:S910YOW:Tape1", LifeTime = 4f },
                new PhraseWithSubtitles { SpeakerName = "Dialog:S910YOW:Speaker", Text = "Dialog:S910YOW:Tape2", LifeTime = 4f },
            });
            return Finish(tile);
        }

        // The hub's gate (S12HomeSweetHome): its terminal opens the gate once the hub is found.
        static void HubGate(PrefabStorage storage)
        {
            TileTemplate hub = WorldPrefabs.TileOf(storage, "Hub-1");
            var terminal = Terminal<Hub.HubGateTerminal>(hub, "HubGateTerminal", new Vector3(10f, 0f, -12f), TerminalState.Active);
            var gate = Terminal<Door>(hub, "HubGate", new Vector3(10f, 0f, -16f), TerminalState.NonActive);
            Set(terminal, "gate", gate);
            FillTree(terminal.gameObject);
            FillTree(gate.gameObject);
        }

        // The Twilight zone's military town (TwilightZone): the town's PC gives its key card, which the gates' terminal
        // takes to open the gate; the power station's terminal tells the quest of the station found; the town's screen
        // runs Laura's chat, whose answers are clicked.
        static NetIdentity TwilightZone()
        {
            TileTemplate tile = Tile("TwilightZone-1");
            Terminal<global::TwilightZone.MilitaryTownPC>(tile, "MilitaryTownPC", new Vector3(0f, 0f, 4f), TerminalState.Active);
            var gates = WorldObjects.AddTerminal<global::TwilightZone.MilitaryTownGates>(tile, "MilitaryTownGates", new Vector3(6f, 0f, 4f));
            Set(gates, "gate", Terminal<Door>(tile, "MilitaryTownGate", new Vector3(6f, 0f, 8f), TerminalState.NonActive));
            // The three power stations, each found once.
            for (int i = 0; i < 3; i++)
                Terminal<global::TwilightZone.PowerStationTerminal>(tile, "PowerStationTerminal", new Vector3(-6f - 6f * i, 0f, 4f), TerminalState.Active);
            LauraChat(tile.transform, new Vector3(0f, 2f, 10f));
            // The vapor gate out of the town: its terminal opens it once the third power station runs.
            var vapor = WorldObjects.AddTerminal<NewVaporGateTerminal>(tile, "NewVaporGateTerminal", new Vector3(12f, 0f, 4f));
            var gate = WorldObjects.AddTerminal<NewDoor>(tile, "VaporGate", new Vector3(12f, 0f, 8f));
            gate.gameObject.AddComponent<Animator>();
            Set(vapor, "m_Gate", gate);
            Set(vapor, "m_Lights", new List<WendigoBasementLight>());
            Set(vapor, "m_GateClosedPopup", "Dialog:M3MilitaryTown:VaporGate_Closed");
            Set(vapor, "m_GateAlreadyOpenedPopup", "Dialog:M3MilitaryTown:GateTerminal_GateOpened");
            return Finish(tile);
        }

        // Laura's chat: its parts by id (the first letter tells who speaks: S the start, D Laura, V the player's answer,
        // E, F and L the endings), a line each but the start's three, each a localization id.
        static readonly string[] s_LauraChatParts =
        {
            "S", "D1", "D2", "D3", "D4", "D5", "D6", "D7", "D8", "D9", "D10", "D11", "D12", "D13", "D14", "D15", "D16", "D17",
            "D18", "D19", "D20", "D21", "D22", "Va", "Vb", "Vc", "Vd", "Ve", "Vf", "Vg", "Vh", "Vi", "Vj", "Vk", "Vl", "Vm",
            "Vn", "Vo", "Vp", "Vq", "Vr", "Vs", "E", "F", "L",
        };

        // The screen with Laura's chat: its text blocks, the answers' root and the answer prefab, whose click answers.
        static void LauraChat(Transform parent, Vector3 at)
        {
            GameObject screen = Obj("LauraChatScreen", parent);
            screen.transform.localPosition = at;
            var chat = screen.AddComponent<LauraChatWindow>();
            var texts = Obj("ChatTexts", screen.transform).AddComponent<RectTransform>();
            chat.chatTextsRect = texts;
            chat.chatTexts = new List<global::TwilightZone.LauraChatPart>();
            for (int i = 1; i <= 2; i++)
                chat.chatTexts.Add(new global::TwilightZone.LauraChatPart { chatText = MenuScenes.Label(texts, "ChatText" + i, "", true) });
            chat.optionsRect = Obj("Options", screen.transform).AddComponent<RectTransform>();
            chat.dialogList = s_LauraChatParts.Select(id => new global::TwilightZone.LauraDialogPart
            {
                id = id,
                dialogs = id == "S" ? new[] { "Dialog:LauraChat:S1", "Dialog:LauraChat:S2", "Dialog:LauraChat:S3" } : new[] { "Dialog:LauraChat:" + id },
            }).ToList();
            GameObject option = EngineLoop.NewPrefab("LauraChatOption");
            option.AddComponent<RectTransform>();
            var answer = option.AddComponent<global::TwilightZone.LauraChatOption>();
            answer.myText = ClickCall.Make(option.transform, "LauraChatAnswer", "", answer, "OnClick").GetComponentInChildren<UnityEngine.UI.Text>();
            chat.chatOption = answer;
        }

        // Beyond the bridge gates (MainQuest-8): walking in, a player sees its character's double shoot itself and the
        // sentinel rise, break the bridge and leave (the doubles' and the scene's animation events), with the double's
        // last words as subtitles; then the bridge can be rebuilt and, after the music, the first part ends (SentinelLeft).
        static void SentinelCutScene(PrefabStorage storage)
        {
            TileTemplate tile = WorldPrefabs.TileOf(storage, "MainQuest-8");
            var trigger = Terminal<CutSceneTrigger>(tile, "CutSceneTrigger", new Vector3(0f, 0f, -14f), TerminalState.NonActive);
            trigger.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = trigger.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(10f, 6f, 2f);
            var scene = Terminal<CutScene>(tile, "CutScene", new Vector3(0f, 0f, -30f), TerminalState.Active);
            scene.gameObject.AddComponent<NetAnimatorBehaviour>();
            var bridge = WorldObjects.AddTerminal<BridgeBuilder>(tile, "BridgeBuilder", new Vector3(0f, 0f, -22f));
            foreach (string field in new[] { "activeCollider", "deathBoxCollider", "deathSphereCollider" })
                Set(bridge, field, Obj(ObjectName(field), bridge.transform).AddComponent<BoxCollider>());
            Set(bridge, "cutscene", scene);
            Set(bridge, "cutSceneTrigger", trigger);
            Set(scene, "bridge", bridge);
            Set(scene, "wall", Obj("Wall", scene.transform).AddComponent<BoxCollider>());
            var attack = Obj("SentinelAttack", scene.transform).AddComponent<BoxCollider>();
            attack.isTrigger = true;
            Set(scene, "sentinelAttackCollider", attack);
            // The scene's timeline, on its own animator: the sentinel rises, breaks the bridge and leaves.
            var timeline = new RuntimeAnimatorController { name = "CutScene", defaultState = "Idle" };
            Animators.State(timeline, "Idle", 1f);
            Animators.State(timeline, "Destroyed", 1f, "Destroyed");
            string[] steps = { "ShowSentinel", "SentinelAwake", "SentinelStart", "SentinelStartPunch", "FirstPunch", "SecondPunch", "ThirdPunch",
                "TowerElectricity", "DestroyBridge", "SentinelScream", "TowerFallOnSentinel", "TowerPushing", "TowerFallOnBridge", "SentinelLeave", "HideSentinel" };
            Animators.Events(Animators.State(timeline, "Activate", steps.Length * 0.2f + 0.1f, "Activate"), steps.Select((e, i) => (i * 0.2f, e, 0)).ToArray());
            scene.GetComponent<Animator>().runtimeAnimatorController = timeline;
            // The doubles of the characters: the one of the player's character plays its end.
            var subtitles = Obj("SubtitlesArea", scene.transform);
            subtitles.transform.localPosition = new Vector3(0f, 0f, 16f);
            subtitles.AddComponent<SubtitlesArea>();
            var area = subtitles.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(30f, 6f, 30f);
            var clones = new List<OldTerminal.PlayerClone>();
            // Each double is a networked object of the tile, whose Sound plays its shot.
            var subIds = (List<NetSubIdentityId>)typeof(NetSubIdentityManager).GetField("m_SubIdentites", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(tile.GetComponent<NetSubIdentityManager>());
            foreach (PlayerCharacter character in WorldScene.Characters)
            {
                GameObject double_ = Buildables.SubIdentity(scene.transform, character.ToString(), subIds);
                double_.AddComponent<Sound>();
                double_.transform.localPosition = new Vector3(clones.Count * 2f - 1f, -1f, 10f);
                var clone = double_.AddComponent<OldTerminal.PlayerClone>();
                clone.cutScene = scene;
                clone.subtitlesArea = subtitles.GetComponent<SubtitlesArea>();
                var end = new RuntimeAnimatorController { name = "PlayerClone", defaultState = "Idle" };
                Animators.State(end, "Idle", 1f);
                Animators.Events(Animators.State(end, "Activate", 5.5f, "Activate"),
                    (0.5f, "PlayerSuicide", 0), (0.6f, "SayBeforeDeath", 0), (4f, "EndOfDeath", 0), (4.5f, "Invise", 0), (5f, "PlayMusic", 0));
                double_.AddComponent<Animator>().runtimeAnimatorController = end;
                Set(scene, character.ToString().ToLowerInvariant(), double_);
                clones.Add(clone);
            }
            Set(trigger, "cutScene", scene);
            Set(trigger, "playerClones", clones.ToArray());
            FillTree(trigger.gameObject);
            FillTree(scene.gameObject);
            FillTree(bridge.gameObject);
        }

        // The end of the first part, after the sentinel's cut scene: a title over the game.
        public static MovementableSimpleWindow EndOfPartOneWindow()
        {
            var window = Windows.Window<SimpleWindow>("EndOfPartOneWindow");
            MenuScenes.Label(window.transform, "Title", "Interface:EndOfPartOne");
            return Windows.Finish(window);
        }
    }
}
