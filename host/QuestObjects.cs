// The quests' part of the world scene and its prefabs: the tips, the tracked quest, the new-quest notice, the subtitles
// and the thought bubble on the player's UI root; the journal window for the windows root; the main quest's tiles
// (the radio station, the Hydra station, the bridge gates) with their terminals; the quest items. Their art is missing.
using System;
using System.Collections;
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

        // The main quest's tiles by their ids in the world settings, each with its terminal.
        public static void Register(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Items", QuestItem("KeyCardVapor3C"), QuestItem("Generator"));
            WorldPrefabs.AddToGroup(storage, "Tiles",
                QuestTile("MainQuest-5", typeof(HarringtonRadiostationTerminal), "Terminal:HarringtonRadiostation", TerminalState.Active),
                QuestTile("MainQuest-7", typeof(TerminalHydra), "Terminal:HydraRadiostation", TerminalState.NonActive),
                QuestTile("MainQuest-8", typeof(TerminalGate), "Terminal:BridgeGate", TerminalState.NonActive));
        }

        static NetIdentity QuestItem(string id) => WorldPrefabs.Item(id, ItemType.Quest);

        // A tile whose terminal stands 4 units north of its centre, a sub-object of the tile with its own record.
        static NetIdentity QuestTile(string id, Type terminalType, string nameKey, TerminalState state)
        {
            NetIdentity tile = WorldPrefabs.Tile(id, TileType.Custom);
            var subs = new List<NetSubIdentityId>();
            GameObject terminal = SubObject(tile.transform, terminalType.Name, subs);
            terminal.transform.localPosition = new Vector3(0f, 0f, 4f);
            var component = (Component)terminal.AddComponent(terminalType);
            Set(component, "m_State", state);
            Set(component, "TerminalNameKey", nameKey);
            Set(component, "m_LayerMask", (LayerMask)LayerMask.GetMask("Usable"));
            if (component is TerminalGate)
            {
                GameObject door = SubObject(tile.transform, "BridgeGateDoor", subs);
                door.transform.localPosition = new Vector3(0f, 0f, 8f);
                Set(component, "m_Door", door.AddComponent<Door>());
            }
            Set(tile.GetComponent<NetSubIdentityManager>(), "m_SubIdentites", subs);
            FillTree(tile.gameObject);
            return tile;
        }

        // A usable object on a tile: its identity, sub id, map object and sound, and a collider on the usable layer.
        static GameObject SubObject(Transform tile, string name, List<NetSubIdentityId> subs)
        {
            var go = new GameObject(name, typeof(NetIdentity));
            go.transform.SetParent(tile, false);
            go.layer = LayerMask.NameToLayer("Usable");
            var subId = go.AddComponent<NetSubIdentityId>();
            Set(subId, "m_SubId", (ushort)(subs.Count + 1));
            subs.Add(subId);
            // A quest's task on the maps (the default type would be a player's icon, which needs the player's info).
            Set(go.AddComponent<MapObject>(), "m_MapObjectType", MapObjectType.MainQuestTask);
            go.AddComponent<Sound>();
            go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            return go;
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
            Set(subtitlesController, "m_MainText", MenuScenes.Label(subtitlesContent.transform, "SubtitlesText", "", true));
            childs.Add(subtitlesController);

            // A thought or speech shows as a bubble over the player.
            PlayerNotifications bubbles = childs.OfType<PlayerNotifications>().FirstOrDefault();
            if (bubbles == null)
                childs.Add(bubbles = Obj("PlayerNotifications", root).AddComponent<PlayerNotifications>());
            Set(bubbles, "m_MindPrefab", BubblePrefab("MindBubble"));
            Set(bubbles, "m_SpeechPrefab", BubblePrefab("SpeechBubble"));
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
                Set(toolbar, "m_RootMenu", Obj("RootMenu", toolbar.transform).AddComponent<RootToolUIMenu>());
            }
            var menu = (AbstractToolUIMenu)typeof(ToolbarController).GetField("m_RootMenu", Fields).GetValue(toolbar);

            var button = ToolbarButton<WindowToolbarButton>(toolbar, menu, "Journal", InputAction.Journal);
            Set(button, "m_WindowType", WindowType.Journal);
            var entries = new List<ChildMenu>((ChildMenu[])typeof(AbstractToolUIMenu).GetField("m_ChildMenus", Fields).GetValue(menu) ?? new ChildMenu[0]);
            entries.Add(new ChildMenu { Button = button.Selectable });
            Set(menu, "m_ChildMenus", entries.ToArray());
        }

        // A button of the toolbar's menu with its title and the hint of the key that submits it (ToolbarAnimatedButton
        // reports its clicks by its object's name, "Toolbar:<name>").
        internal static T ToolbarButton<T>(ToolbarController toolbar, AbstractToolUIMenu menu, string name, InputAction action) where T : ToolbarAnimatedButton
        {
            GameObject go = Obj(name, menu.transform);
            go.AddComponent<Image>();
            go.AddComponent<LayoutElement>();
            go.AddComponent<HorizontalLayoutGroup>();
            var button = go.AddComponent<T>();
            MenuScenes.Label(go.transform, "Title", "Interface:" + name);
            var hint = Obj(name + "Hint", go.transform).AddComponent<ToolBarHint>();
            Set(hint, "m_Action", action);
            Set(hint, "m_HintText", MenuScenes.Label(hint.transform, "Key", "", true));
            Set(hint, "m_Button", button.Selectable);
            Set(hint, "m_Toolbar", toolbar);
            Set(button, "m_Hint", hint);
            return button;
        }

        static List<PlayerUIBehaviour> Childs(PlayerUIRoot uiRoot)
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

        static Bubble BubblePrefab(string name)
        {
            GameObject go = EngineLoop.NewPrefab(name);
            go.AddComponent<RectTransform>();
            var bubble = go.AddComponent<Bubble>();
            Set(bubble, "m_Text", MenuScenes.Label(go.transform, "BubbleText", "", true));
            return bubble;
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
            Set(objective, "m_Text", MenuScenes.Label(go.transform, "Text", "", true));
            Set(objective, "m_Icon", Obj("Icon", go.transform).AddComponent<Image>());
            Set(objective, "m_CompletedIcon", BlankSprite());
            Set(objective, "m_NotCompletedIcon", BlankSprite());
            return objective;
        }
    }
}
