// The quests' part of the world scene and its prefabs: the tips, the tracked quest, the new-quest notice, the subtitles,
// the thought bubble and the hints and popups over the world's objects on the player's UI root, the toolbar's journal
// button; the journal window (in Windows' table); the main quest's tiles (the radio station, the Hydra station, the
// bridge gates) with their terminals; the quest items. Their art is missing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrandNewUI;
using MainQuest;
using NetObjects;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class QuestObjects
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        // The main quest's tiles by their ids in the world settings, each with its terminal; the quest items.
        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", QuestItem("KeyCardVapor3C"), QuestItem("Generator"), GeneratorToPickUp());
            var radio = QuestTile<HarringtonRadiostationTerminal>("MainQuest-5", "Terminal:HarringtonRadiostation", TerminalState.Active,
                "ActivateTheRadioStation");
            // The room's thought, which turns on with the station: the player inside thinks it once.
            var room = new GameObject("MindTrigger", typeof(BoxCollider), typeof(MindTrigger));
            room.transform.SetParent(radio.transform, false);
            room.GetComponent<BoxCollider>().isTrigger = true;
            room.GetComponent<BoxCollider>().size = new Vector3(8f, 4f, 8f);
            room.GetComponent<MindTrigger>().m_MindID = "M5KeyCard";
            Set(radio, "m_MindTrigger", room);
            // Its message once used (it turns NonActive as it gives the card), shown as a popup and, to the player in
            // the room, as subtitles under the terminal's name.
            Set(radio, "m_NonActive", new[] { "Dialog:M5Harrington:Msg3" });
            var area = new GameObject("SubtitlesArea", typeof(BoxCollider), typeof(SubtitlesArea));
            area.transform.SetParent(radio.transform, false);
            area.GetComponent<BoxCollider>().isTrigger = true;
            area.GetComponent<BoxCollider>().size = new Vector3(8f, 4f, 8f);
            Set(radio, "SubtitlesArea", area.GetComponent<SubtitlesArea>());
            Set(radio, "ShowSubtitlesForDialog", true);
            var hydra = QuestTile<TerminalHydra>("MainQuest-7", "Terminal:HydraRadiostation", TerminalState.NonActive, "ActivateTheHydraRadioStation");
            // Beside the Hydra station: the radio mast that a generator powers (the step UseGenerator) and two
            // generators to pick up, one for the mast and one for the station.
            TileTemplate hydraTile = hydra.GetComponentInParent<TileTemplate>();
            var mast = QuestTerminal<TerminalMapOpener>(hydraTile, "RadioMast", new Vector3(-6f, 0f, 4f), "Terminal:RadioMast", TerminalState.NonActive,
                "UseGenerator");
            Set(mast, "m_IsMainQuest", true);
            hydraTile.objects = new List<ObjectTemplate>
            {
                new ObjectTemplate { id = "GeneratorMainQuest", localPosition = new Vector3(-3f, 0f, -6f), localEulerAngles = Vector3.zero },
                new ObjectTemplate { id = "GeneratorMainQuest", localPosition = new Vector3(3f, 0f, -6f), localEulerAngles = Vector3.zero },
            };
            var gate = QuestTile<TerminalGate>("MainQuest-8", "Terminal:BridgeGate", TerminalState.NonActive, "GoOverTheBridge");
            // The bridge gates' door, which the gate terminal opens.
            TileTemplate gateTile = gate.GetComponentInParent<TileTemplate>();
            var door = Usable(WorldObjects.AddTerminal<Door>(gateTile, "BridgeGateDoor", new Vector3(0f, 0f, 8f)), "GoOverTheBridge");
            door.gameObject.AddComponent<Animator>();
            Set(gate, "m_Door", door);
            WorldPrefabs.AddToGroup(storage, "Tiles", Finish(radio), Finish(hydra), Finish(gate));

            // The tutorial's objects on the home tile: the chest with the tents (its step TGrabShelter gives the Build
            // skill) and the map (TFindMap), each usable while the tracked tutorial is at its step.
            TileTemplate home = WorldPrefabs.TileOf(storage, "HomeTutorial");
            TutorialObject(home, "ChestWithTents", "Build", new Vector3(4f, 0f, -10f));
            TutorialObject(home, "alaskamap", "Map", new Vector3(-4f, 0f, -10f));
            FillTree(home.gameObject);
        }

        static void TutorialObject(TileTemplate tile, string name, string skill, Vector3 at)
        {
            var step = Usable(WorldObjects.AddTerminal<CompleteTutorialStep>(tile, name, at), MapObjectType.PointOfInterest, null, null);
            step.gameObject.AddComponent<Shining>();
            Set(step, "_skillID", skill);
        }

        static NetIdentity QuestItem(string id) => WorldPrefabs.Item(id, ItemType.Quest);

        // The generator lying in the world: picked up (Space or F) it gives the quest item Generator.
        static NetIdentity GeneratorToPickUp()
        {
            NetIdentity model = QuestItem("GeneratorMainQuest");
            model.gameObject.layer = LayerMask.NameToLayer("Usable");
            model.gameObject.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
            Set(model.gameObject.AddComponent<ItemUsable>(), "usableDistance", 2.5f);
            FillTree(model.gameObject);
            return model;
        }

        // A tile whose terminal stands 4 m north of its centre.
        static T QuestTile<T>(string id, string nameKey, TerminalState state, string stepId) where T : Component =>
            QuestTerminal<T>(WorldPrefabs.Tile(id, TileType.Custom).GetComponent<TileTemplate>(), typeof(T).Name, new Vector3(0f, 0f, 4f), nameKey,
                state, stepId);

        // A quest's terminal at that place of the tile, in its first state, named on its hint and subtitles.
        static T QuestTerminal<T>(TileTemplate tile, string name, Vector3 at, string nameKey, TerminalState state, string stepId) where T : Component
        {
            T terminal = Usable(WorldObjects.AddTerminal<T>(tile, name, at), stepId);
            Set(terminal, "m_State", state);
            Set(terminal, "TerminalNameKey", nameKey);
            // Its hint, while no state of its own names another, is its name.
            Set(terminal, "m_Popup", nameKey);
            Buildables.SeesUsables(terminal);
            return terminal;
        }

        // A usable on a tile: on the usable layer, with a record of its own (the tile's map objects get one each).
        static T Usable<T>(T usable, string stepId) where T : Component => Usable(usable, MapObjectType.MainQuest, "IRIS816Flight", stepId);

        static T Usable<T>(T usable, MapObjectType type, string questId, string stepId) where T : Component
        {
            usable.gameObject.layer = LayerMask.NameToLayer("Usable");
            // Reached from the player's eyes, 1.8 m up, at arm's length.
            Set(usable, "usableDistance", 3f);
            BoxCollider box = usable.GetComponent<BoxCollider>();
            box.center = new Vector3(0f, 1f, 0f);
            box.size = new Vector3(1f, 2f, 1f);
            // On the maps as a place (of a quest's step); a map object is a player's marker unless told otherwise.
            var icon = usable.gameObject.AddComponent<MapObject>();
            Set(icon, "m_MapObjectType", type);
            Set(icon, "m_QuestID", questId);
            Set(icon, "m_QuestStepID", stepId);
            return usable;
        }

        static NetIdentity Finish(Component terminal)
        {
            GameObject tile = terminal.GetComponentInParent<TileTemplate>().gameObject;
            FillTree(tile);
            return tile.GetComponent<NetIdentity>();
        }

        // The root's quest parts; the thought bubbles go to the notifications of the HUD (added here if it has none).
        public static void Build(PlayerUIRoot uiRoot)
        {
            List<PlayerUIBehaviour> childs = Childs(uiRoot);
            Transform root = uiRoot.transform;
            Toolbar(root, childs);

            // The tips: the controller hides its parent until a step shows.
            GameObject hintRoot = Obj("HintWindowRoot", root);
            GameObject hint = Obj("HintWindow", hintRoot.transform);
            var hints = hint.AddComponent<HintWindowController>();
            Set(hints, "m_TextRoot", Obj("TextRoot", hint.transform).GetComponent<RectTransform>());
            Set(hints, "m_HighlightColor", new Color(1f, 0.6f, 0f));
            Set(hints, "m_CustomIcons", System.Activator.CreateInstance(FieldType(hints, "m_CustomIcons")));
            childs.Add(hints);

            GameObject tracked = Obj("TrackedQuestHUD", root);
            var hud = tracked.AddComponent<TrackedQuestHUD>();
            GameObject task = Obj("Task", tracked.transform);
            GameObject taskRoot = Obj("TaskRoot", task.transform);
            Set(hud, "m_Task", task);
            Set(hud, "m_TaskRoot", taskRoot);
            Set(hud, "m_TaskTitleText", MenuScenes.Label(taskRoot.transform, "TaskTitle", "", true));
            Set(hud, "m_TaskContentText", MenuScenes.Label(taskRoot.transform, "TaskContent", "", true));
            GameObject notice = Obj("Notification", task.transform);
            Set(hud, "m_Notification", notice);
            Set(hud, "m_NotificationTitleText", MenuScenes.Label(notice.transform, "NotificationTitle", "", true));
            Set(hud, "m_NotificationContentText", MenuScenes.Label(notice.transform, "NotificationContent", "", true));
            notice.SetActive(false);
            childs.Add(hud);

            GameObject newQuest = Obj("NewQuestNotification", root);
            var notification = newQuest.AddComponent<BrandNewUI.NewQuestNotification>();
            GameObject content = Obj("Content", newQuest.transform);
            Set(notification, "m_ContentRoot", content);
            Set(notification, "m_Icon", Obj("Icon", content.transform).AddComponent<Image>());
            Set(notification, "m_Highlight", Obj("Highlight", content.transform).AddComponent<Image>());
            GameObject lines = Obj("Lines", content.transform);
            Obj("Line1", lines.transform);
            Obj("Line2", lines.transform);
            Set(notification, "m_TextRoot", lines.GetComponent<RectTransform>());
            Set(notification, "m_TextPrefab", TextPrefab("NoticeText"));
            Set(notification, "m_KeyboardKey", TextPrefab("KeyboardKey").GetComponent<RectTransform>());
            Set(notification, "m_GamepadKey", TextPrefab("GamepadKey").GetComponent<RectTransform>());
            childs.Add(notification);

            GameObject subtitles = Obj("Subtitles", root);
            var subtitlesController = subtitles.AddComponent<SubtitlesController>();
            GameObject subtitlesContent = Obj("Content", subtitles.transform);
            Set(subtitlesController, "m_ContentRoot", subtitlesContent);
            Set(subtitlesController, "m_NameColor", new Color(1f, 0.6f, 0f));
            Set(subtitlesController, "m_MainText", MenuScenes.Label(subtitlesContent.transform, "SubtitlesText", "", true));
            childs.Add(subtitlesController);

            // A thought or speech shows as a bubble over the player.
            PlayerNotifications bubbles = childs.OfType<PlayerNotifications>().FirstOrDefault();
            if (bubbles == null)
                childs.Add(bubbles = Obj("PlayerNotifications", root).AddComponent<PlayerNotifications>());
            Set(bubbles, "m_MindPrefab", LabelPrefab<Bubble>("MindBubble"));
            Set(bubbles, "m_SpeechPrefab", LabelPrefab<Bubble>("SpeechBubble"));

            // The hints over the world's objects (added here if the root has none): each terminal gets its hint creator,
            // whose popup shows the terminal's messages; each creature its panel.
            OtherUIRoot others = childs.OfType<OtherUIRoot>().FirstOrDefault();
            if (others == null)
                childs.Add(others = Obj("OtherUIRoot", root).AddComponent<OtherUIRoot>());
            Set(others, "m_UIHintPrefab", LabelPrefab<UIHint>("UIHint"));
            Set(others, "m_HintsWithPopupRootPrefab", HintsRootPrefab());
            Set(others, "m_PopupPrefab", LabelPrefab<PopupMessage>("PopupMessage", "m_MessageText"));
            // A creature's panel, with its health on a bar as the player's notifications draw it.
            GameObject creature = PlayerHud.Prefab("CreatureUI");
            Set(creature.AddComponent<CreatureUI>(), "m_BarPrefab", typeof(PlayerNotifications).GetField("m_BarPrefab", Fields).GetValue(bubbles));
            FillTree(creature);
            Set(others, "m_CreatureUI", creature.GetComponent<CreatureUI>());
        }

        // The toolbar with the journal's button, which N submits; the building placement that the toolbar follows.
        static void Toolbar(Transform root, List<PlayerUIBehaviour> childs)
        {
            if (!childs.OfType<PlayerBuildingUIController>().Any())
                childs.Add(Obj("PlayerBuildingUI", root).AddComponent<PlayerBuildingUIController>());
            ToolbarController toolbar = childs.OfType<ToolbarController>().FirstOrDefault();
            if (toolbar == null)
            {
                childs.Add(toolbar = Obj("Toolbar", root).AddComponent<ToolbarController>());
                // At the screen's top right, away from the rest of the UI: its hover rect (MouseCheckRect, 100 pixels
                // square at its place) holds its buttons.
                toolbar.transform.localPosition = new Vector3(1800f, 1000f, 0f);
                Set(toolbar, "m_RootMenu", Obj("RootMenu", toolbar.transform).AddComponent<RootToolUIMenu>());
            }
            ToolbarButton(toolbar, "Journal", WindowType.Journal, InputAction.Journal, "Interface:Journal");
        }

        // A button of the toolbar's root menu that opens a window, with the hint of the key that submits it.
        internal static WindowToolbarButton ToolbarButton(ToolbarController toolbar, string name, WindowType window, InputAction key, string title)
        {
            var menu = (AbstractToolUIMenu)typeof(ToolbarController).GetField("m_RootMenu", Fields).GetValue(toolbar);

            // ToolbarAnimatedButton reports its clicks by its object's name ("Toolbar:Journal").
            GameObject go = Obj(name, menu.transform);
            go.AddComponent<Image>();
            go.AddComponent<LayoutElement>();
            go.AddComponent<HorizontalLayoutGroup>();
            var button = go.AddComponent<WindowToolbarButton>();
            Set(button, "m_WindowType", window);
            MenuScenes.Label(go.transform, "Title", title);
            var hint = Obj(name + "Hint", go.transform).AddComponent<ToolBarHint>();
            Set(hint, "m_Action", key);
            Set(hint, "m_HintText", MenuScenes.Label(hint.transform, "Key", "", true));
            Set(hint, "m_Button", button.Selectable);
            Set(hint, "m_Toolbar", toolbar);
            Set(button, "m_Hint", hint);
            var entries = new List<ChildMenu>((ChildMenu[])typeof(AbstractToolUIMenu).GetField("m_ChildMenus", Fields).GetValue(menu) ?? new ChildMenu[0]);
            entries.Add(new ChildMenu { Button = button.Selectable });
            Set(menu, "m_ChildMenus", entries.ToArray());
            return button;
        }

        internal static List<PlayerUIBehaviour> Childs(PlayerUIRoot uiRoot)
        {
            var childs = (List<PlayerUIBehaviour>)typeof(PlayerUIRoot).GetField("m_Childs", Fields).GetValue(uiRoot);
            if (childs == null)
                Set(uiRoot, "m_Childs", childs = new List<PlayerUIBehaviour>());
            return childs;
        }

        static Type FieldType(object target, string field) => target.GetType().GetField(field, Fields).FieldType;

        static Text TextPrefab(string name)
        {
            GameObject go = EngineLoop.NewPrefab(name);
            go.AddComponent<RectTransform>();
            return go.AddComponent<Text>();
        }

        static HintsWithPopupRoot HintsRootPrefab()
        {
            GameObject go = PlayerHud.Prefab("HintsWithPopupRoot");
            var hints = go.AddComponent<HintsWithPopupRoot>();
            Set(hints, "m_HintsRoot", Obj("Hints", go.transform).transform);
            Set(hints, "m_PopupRoot", Obj("Popups", go.transform).transform);
            return hints;
        }

        // A prefab of a part that shows one text (a bubble, a hint, a popup), in the field of that name.
        static T LabelPrefab<T>(string name, string textField = "m_Text") where T : Component
        {
            GameObject go = PlayerHud.Prefab(name);
            var part = go.AddComponent<T>();
            Set(part, textField, MenuScenes.Label(go.transform, "Text", "", true));
            return part;
        }

        // The journal: the quests tab (quest lines, the chosen quest's steps, the track button) and the quest items tab
        // (a slot each), switched by their buttons or Q/E.
        public static MovementableSimpleWindow Journal()
        {
            var window = Windows.Window<MovementableSimpleWindow>("JournalWindow");
            GameObject go = window.gameObject;
            var journal = go.AddComponent<JournalWindow>();
            go.AddComponent<CustomSelectableRoot>();
            MenuScenes.Label(go.transform, "Title", "Interface:Journal");
            Set(journal, "m_QuestsButton", Toggle(go.transform, "QuestsButton", "Interface:Journal:Quests"));
            Set(journal, "m_QuestItemsButton", Toggle(go.transform, "QuestItemsButton", "Interface:Journal:QuestItems"));
            Set(journal, "m_SwitchLeftHint", SwitchHint(go.transform, "SwitchLeftHint", InputAction.RotateLeft));
            Set(journal, "m_SwitchRightHint", SwitchHint(go.transform, "SwitchRightHint", InputAction.RotateRight));

            GameObject quests = Obj("QuestsTab", go.transform);
            var questsTab = quests.AddComponent<QuestsTab>();
            Set(questsTab, "m_QuestLinePrefab", QuestLinePrefab());
            Set(questsTab, "m_QuestObjectivePrefab", ObjectivePrefab());
            Set(questsTab, "m_QuestLinesRoot", Obj("QuestLines", quests.transform).GetComponent<RectTransform>());
            Set(questsTab, "m_QuestName", MenuScenes.Label(quests.transform, "QuestName", "", true));
            Set(questsTab, "m_QuestStatus", MenuScenes.Label(quests.transform, "QuestStatus", "", true));
            Set(questsTab, "m_QuestDescription", MenuScenes.Label(quests.transform, "QuestDescription", "", true));
            Set(questsTab, "m_QuestObjectivesRoot", Obj("QuestObjectives", quests.transform).GetComponent<RectTransform>());
            GameObject track = Obj("TrackQuestButton", quests.transform);
            var trackButton = track.AddComponent<TrackQuestButton>();
            Set(trackButton, "m_Button", track.AddComponent<Button>());
            Set(trackButton, "m_Text", MenuScenes.Label(track.transform, "Label", "", true));
            Set(questsTab, "m_TrackQuest", trackButton);
            Set(journal, "m_Quests", questsTab);

            GameObject items = Obj("QuestItemsTab", go.transform);
            var itemsTab = items.AddComponent<QuestItemsTab>();
            GameObject slots = Obj("QuestItemSlots", items.transform);
            for (int i = 0; i < 8; i++)
            {
                GameObject slot = Obj("QuestItemSlot" + i, slots.transform);
                var itemSlot = slot.AddComponent<QuestItemSlot>();
                GameObject inner = Obj("Inner", slot.transform);
                Set(itemSlot, "m_Inner", inner.GetComponent<RectTransform>());
                Set(itemSlot, "m_Icon", Obj("Icon", inner.transform).AddComponent<Image>());
                Set(itemSlot, "m_ItemCount", MenuScenes.Label(inner.transform, "Count", "", true));
                Set(itemSlot, "m_Background", slot.AddComponent<Image>());
            }
            Set(itemsTab, "m_QuestItemSlotsRoot", slots.GetComponent<RectTransform>());
            Set(itemsTab, "m_ItemName", MenuScenes.Label(items.transform, "ItemName", "", true));
            Set(itemsTab, "m_ItemDescription", MenuScenes.Label(items.transform, "ItemDescription", "", true));
            Set(journal, "m_QuestItems", itemsTab);
            return Windows.Finish(window);
        }

        static JournalWindowToggle Toggle(Transform parent, string name, string label)
        {
            GameObject go = Obj(name, parent);
            var toggle = go.AddComponent<JournalWindowToggle>();
            Set(toggle, "m_Button", go.AddComponent<Button>());
            Set(toggle, "m_Background", go.AddComponent<Image>());
            MenuScenes.Label(go.transform, "Label", label);
            return toggle;
        }

        // The key that switches to the tab on that side (Q, E).
        static KeyHint SwitchHint(Transform parent, string name, InputAction action)
        {
            var hint = Obj(name, parent).AddComponent<KeyHint>();
            Set(hint, "m_Action", action);
            Set(hint, "m_IsShowKeyHintText", true);
            Set(hint, "m_HintText", MenuScenes.Label(hint.transform, "Key", "", true));
            return hint;
        }

        static QuestLine QuestLinePrefab()
        {
            GameObject go = EngineLoop.NewPrefab("QuestLine");
            go.AddComponent<RectTransform>();
            var line = go.AddComponent<QuestLine>();
            Set(line, "m_Title", MenuScenes.Label(go.transform, "Title", "", true));
            Set(line, "m_Point", Obj("Point", go.transform).AddComponent<Image>());
            FillTree(go);
            return line;
        }

        static QuestObjective ObjectivePrefab()
        {
            GameObject go = EngineLoop.NewPrefab("QuestObjective");
            go.AddComponent<RectTransform>();
            var objective = go.AddComponent<QuestObjective>();
            Set(objective, "m_Icon", Obj("Icon", go.transform).AddComponent<Image>());
            Set(objective, "m_Text", MenuScenes.Label(go.transform, "Text", "", true));
            // The step's mark, which the screen shows by its name.
            Sprite done = BlankSprite(), toDo = BlankSprite();
            done.name = "Done";
            toDo.name = "ToDo";
            Set(objective, "m_CompletedIcon", done);
            Set(objective, "m_NotCompletedIcon", toDo);
            return objective;
        }
    }
}
