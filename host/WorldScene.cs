// The world scene ("NewWorldGeneration"): the network manager, the object creator with the global systems that it
// binds to the store's global records (each with the NetIdentity that the record's data lands on), the world with
// its settings, the character picker and the player's UI root. What only holds other objects is filled by
// SceneBuilder.Fill; what the code's logic reads is set here.
using System;
using System.Collections.Generic;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class WorldScene
    {
        public const string Name = "NewWorldGeneration";

        // The characters that the picker offers, by their prefab ids: every character of PlayerCharacter but None, as
        // the game takes eight players.
        public static readonly PlayerCharacter[] Characters = { PlayerCharacter.Anna, PlayerCharacter.Chang, PlayerCharacter.Cole,
            PlayerCharacter.Jeffrey, PlayerCharacter.Oliver, PlayerCharacter.Robin, PlayerCharacter.Vivian, PlayerCharacter.William };

        // The global systems in the order of NetObjectCreator's fields; each object is named as its record's prefab id.
        static readonly (string Id, Type Type, string Field)[] s_Globals =
        {
            (NetObjectCreator.DirectorId, typeof(ServerDirectorReplica), "m_ServerDirectorReplica"),
            (NetObjectCreator.DayNightControlId, typeof(DayNightControl), "m_DayNightControl"),
            (NetObjectCreator.WorldId, typeof(World), "m_World"),
            (NetObjectCreator.MapControllerId, typeof(MapController), "m_MapController"),
            (NetObjectCreator.TransitSystemId, typeof(TransitSystem), "m_TransitSystem"),
            (NetObjectCreator.BroadcasterId, typeof(Broadcaster), "m_Broadcaster"),
            (NetObjectCreator.VisualEffectCenterId, typeof(VisualEffectCenter), "m_VisualEffectCenter"),
            (NetObjectCreator.QuestSystemId, typeof(QuestSystem), "m_QuestSystem"),
            (NetObjectCreator.ChannelBufferOverflowTesterId, typeof(ChannelBufferOverflowTester), "m_ChannelBufferOverflowTester"),
            (NetObjectCreator.WeatherControllerId, typeof(WeatherController), "m_WeatherController"),
            (NetObjectCreator.ChatControllerId, typeof(ChatController), "m_ChatController"),
            (NetObjectCreator.GlobalQuestStorageId, typeof(GlobalQuestStorage), "m_GlobalQuestStorage"),
            (NetObjectCreator.QuestItemStorageId, typeof(QuestItemStorage), "m_QuestItemStorage"),
            (NetObjectCreator.FinalLaboratorySystemId, typeof(FinalLaboratorySystem), "m_FinalLaboratorySystem"),
        };

        // The parts that share a global system's object (and its record): the hub's day counter beside the day and
        // night, the blizzard's creature spawner beside the weather.
        static readonly Dictionary<Type, Type> s_GlobalParts = new Dictionary<Type, Type>
        {
            { typeof(DayNightControl), typeof(HubDayCounter) },
            { typeof(WeatherController), typeof(BlizzardSpawner) },
        };

        public static void Register()
        {
            UnityEngine.SceneManagement.SceneManager.Register(Name, Build);
            WorldPrefabs.Register();
            GameObject ambient = EngineLoop.NewPrefab("AmbientPrefab");
            ambient.AddComponent<AudioSource>();
            Add(ambient, "Ambient");
            FillTree(ambient);
            Resources.Add("Prefabs/AmbientPrefab", ambient);
        }

        static void Build()
        {
            ClearShared();
            GameObject eventSystem = MenuScenes.EventSystemObject();
            GameObject input = MenuScenes.InputObject();

            GameObject objects = new GameObject("Objects");
            GameObject globals = new GameObject("GlobalSystems");
            globals.SetActive(false);
            GameObject creatorObject = Obj("NetObjectCreator", null, "NetObjects.NetObjectCreator");
            Component creator = Get(creatorObject, "NetObjects.NetObjectCreator");
            Set(creator, "m_ObjectRoot", objects.transform);
            foreach (var (id, type, field) in s_Globals)
            {
                var go = new GameObject(id, typeof(NetIdentity));
                go.transform.SetParent(globals.transform, false);
                Component system = go.AddComponent(type);
                Share(system);
                Set(creator, field, system);
                if (s_GlobalParts.TryGetValue(type, out Type part))
                    go.AddComponent(part);
            }
            World world = globals.GetComponentInChildren<World>(true);
            Set(world, "m_Data", Resources.Load<WorldData>("Data/WorldData"));
            Set(globals.GetComponentInChildren<GlobalQuestStorage>(true), "m_QuestsXML", Resources.Load<TextAsset>("Data/GlobalQuests"));
            // The night's cold comes with the night phase (23:00) and goes at dawn (6:00).
            Set(globals.GetComponentInChildren<DayNightControl>(true), "m_StartCold", 23f);

            GameObject systems = Obj("Systems", null, "Compression", "AthmosphereController", "BackgroundSound", "BackgroundMusic");
            Share(Get(systems, "Compression"));
            Share(Get(systems, "AthmosphereController"));
            // The music's tracks: a silent one (the first track above ground is always played first).
            var silence = new List<AudioClip> { AudioClip.Create("Music", 0, 1, 44100, false) };
            Set(Get(systems, "BackgroundMusic"), "audioClipsOnground", silence);
            Set(Get(systems, "BackgroundMusic"), "audioClipsUnderground", silence);

            GameObject canvas = Obj("Canvas", null);
            GameObject uiRoot = Obj("PlayerUI", canvas.transform, "BrandNewUI.PlayerUIRoot");
            Share(Get(uiRoot, "BrandNewUI.PlayerUIRoot"));
            // The camera that follows the player, at its distance above and behind the rig.
            GameObject rig = new GameObject("CameraRig");
            rig.transform.SetParent(uiRoot.transform, false);
            GameObject camera = new GameObject("Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.SetParent(rig.transform, false);
            camera.transform.localPosition = new Vector3(0f, 20f, -20f);
            // It looks down at the rig (the player) from above and behind, as the scene's camera is set.
            camera.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
            // The camera's image effects, which the atmosphere tunes.
            camera.AddComponent<Colorful.FastVignette>();
            camera.AddComponent<Colorful.FastVignette>().Color = new Color(0.49f, 0f, 0.86f);
            camera.AddComponent<Colorful.DynamicLookup>();
            camera.AddComponent<Colorful.Noise>();
            camera.AddComponent<Colorful.GaussianBlur>().enabled = false;
            camera.AddComponent<Colorful.VintageFast>().Filter = Colorful.Vintage.InstragramFilter.Earlybird;
            camera.AddComponent<UnityStandardAssets.CinematicEffects.DepthOfField>();
            Set(Get(systems, "AthmosphereController"), "m_Fog", camera.AddComponent<UnityStandardAssets.ImageEffects.GlobalFog>());
            Set(Get(systems, "AthmosphereController"), "m_Bloom", camera.AddComponent<UnityStandardAssets.ImageEffects.BloomOptimized>());
            var cameraMovement = camera.AddComponent<CameraMovement>();
            camera.AddComponent<CameraShake>();
            HudParts.DrunkEffect(camera);
            // The high-pass filter that the periscope's view turns on.
            camera.AddComponent<AudioHighPassFilter>();
            camera.AddComponent<AudioFilters>();
            Set(cameraMovement, "m_GlowController", camera.AddComponent<GlowController>());
            // The HUD is initialized before the windows, which register their inventories with the hot bar.
            var uiChilds = new List<PlayerUIBehaviour> { cameraMovement };
            uiChilds.AddRange(PlayerHud.Build(uiRoot.transform));
            uiChilds.Add(Windows.Build(uiRoot.transform));
            Set(Get(uiRoot, "BrandNewUI.PlayerUIRoot"), "m_Childs", uiChilds);
            GameObject characters = Obj("Characters", null);
            GameObject picker = Picker(canvas.transform, characters.transform);

            GameObject manager = Obj("NetManager", null, "NetManager");
            Set(Get(manager, "NetManager"), "m_NetObjectCreator", creator);
            Set(Get(manager, "NetManager"), "m_PlayerSelectionController", picker.GetComponent<PlayerSelectionController>());
            PauseMenuObjects.Build(uiRoot.GetComponent<PlayerUIRoot>(), manager.GetComponent<NetManager>());
            QuestObjects.Build(uiRoot.GetComponent<PlayerUIRoot>());
            TamingObjects.Build(uiRoot.GetComponent<PlayerUIRoot>());
            WorldWindows.MapButton(uiRoot.GetComponent<PlayerUIRoot>());
            InventoryWindows.Build(uiRoot.GetComponent<PlayerUIRoot>());
            BuildMenu.Build(uiRoot.GetComponent<PlayerUIRoot>());
            GearObjects.Ghosts(uiRoot.GetComponent<PlayerUIRoot>());
            ReviveObjects.Build(uiRoot.GetComponent<PlayerUIRoot>());

            Finish(eventSystem, input, objects, globals, creatorObject, systems, characters, canvas, manager);
        }

        // The character picker: a model of each character (a click on it picks that character, as the engine's
        // OnMouseUp on its collider does) and the panel whose Start button accepts the pick.
        static GameObject Picker(Transform canvas, Transform characters)
        {
            GameObject go = Obj("PlayerSelection", canvas);
            var controller = go.AddComponent<PlayerSelectionController>();
            var models = new PlayerSelection[Characters.Length];
            for (int i = 0; i < Characters.Length; i++)
            {
                GameObject model = Obj(Characters[i].ToString(), characters);
                model.AddComponent<Animator>();
                model.AddComponent<BoxCollider>();
                models[i] = model.AddComponent<PlayerSelection>();
                Set(models[i], "m_PlayerCharacter", Characters[i]);
                MenuScenes.Label(model.transform, "Name", "Character:" + Characters[i]);
            }
            Set(controller, "m_Players", models);

            GameObject panel = Obj("PlayerSelectorUI", canvas);
            var ui = panel.AddComponent<PlayerSelectorUI>();
            Set(ui, "m_Controller", controller);
            Set(ui, "m_PlayerNameText", MenuScenes.Label(panel.transform, "PlayerName", "", true));
            Set(ui, "m_PlayerDescText", MenuScenes.Label(panel.transform, "PlayerDesc", "", true));
            Set(ui, "m_PlayerStatsText", MenuScenes.Label(panel.transform, "PlayerStats", "", true));
            GameObject accept = Obj("AcceptButton", panel.transform);
            var button = accept.AddComponent<Button>();
            MenuScenes.Label(accept.transform, "Label", "Simple:Accept");
            button.onClick.AddListener(ui.StartButtonPressed);
            Set(ui, "m_StartButton", button);
            return go;
        }
    }
}
