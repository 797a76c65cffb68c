// The player's HUD and input, children of the player's UI root (BrandNewUI.PlayerUIRoot lists them in m_Childs and
// initializes them when the local player is ready): the input controller, the three stat bars, the clock, the hot bar
// (the bag's row of slots), the effects and the notifications. Each part is built by its own method; a job adds its
// part to Parts below. What a part's fields still lack (images, texts, prefabs) is filled by SceneBuilder.Fill.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class PlayerHud
    {
        // The parts in the order of the scene; each builds its object under the root and returns its component.
        static readonly List<Func<Transform, PlayerUIBehaviour>> Parts = new List<Func<Transform, PlayerUIBehaviour>>
        {
            TutorialObjects.Highlights, InputController, LifeStats, Clock, HotBar, Effects, Notifications, WorldWindows.Minimap, HudParts.Tinkering,
        };

        public static List<PlayerUIBehaviour> Build(Transform uiRoot)
        {
            var childs = new List<PlayerUIBehaviour>();
            foreach (var part in Parts)
                childs.Add(part(uiRoot));
            return childs;
        }

        // Turns the keys and the mouse into the player's moves, aim and actions.
        static PlayerUIBehaviour InputController(Transform uiRoot)
        {
            var input = Obj("PlayerInputController", uiRoot).AddComponent<PlayerInputController>();
            Set(input, "m_InteracteMask", (LayerMask)LayerMask.GetMask("Player", "Enemy", "Usable", "Building", "QuestUsable"));
            Set(input, "m_AimMask", (LayerMask)LayerMask.GetMask("Default", "Enemy", "Building", "Resource", "Obstacle", "Ground", "Terrain"));
            return input;
        }

        // Health, satiety and warmth, a bar each with its value as a number.
        static PlayerUIBehaviour LifeStats(Transform uiRoot)
        {
            GameObject go = Obj("LifeStats", uiRoot);
            var stats = go.AddComponent<LifeStats>();
            Set(stats, "m_HealthBar", Bar(go.transform, "HealthBar", StatType.Health));
            Set(stats, "m_SatietyBar", Bar(go.transform, "SatietyBar", StatType.Satiety));
            Set(stats, "m_WarmBar", Bar(go.transform, "WarmBar", StatType.Warm));
            return stats;
        }

        static StatBarHUD Bar(Transform parent, string name, StatType type)
        {
            var bar = Obj(name, parent).AddComponent<StatBarHUD>();
            Set(bar, "m_Type", type);
            // The bar's icon (its art is missing: a blank sprite under the stat's name).
            Sprite icon = BlankSprite();
            icon.name = type.ToString();
            Obj("Icon", bar.transform).AddComponent<Image>().sprite = icon;
            Set(bar, "m_ValueText", MenuScenes.Label(bar.transform, "Value", "", true));
            return bar;
        }

        // The time of day, its phase and the days survived.
        static PlayerUIBehaviour Clock(Transform uiRoot)
        {
            GameObject go = Obj("TimeHUD", uiRoot);
            var clock = go.AddComponent<TimeHUD>();
            Set(clock, "m_TimeText", MenuScenes.Label(go.transform, "Time", "", true));
            Set(clock, "m_TimeDayPhasesText", MenuScenes.Label(go.transform, "DayPhase", "", true));
            Set(clock, "m_DaySurvivedText", MenuScenes.Label(go.transform, "DaysSurvived", "", true));
            return clock;
        }

        // The hot bar: the player's bag as a row of slots (keys 1 to 0 choose a slot, a second press uses it).
        static PlayerUIBehaviour HotBar(Transform uiRoot)
        {
            GameObject go = Obj("InventoryRoot", uiRoot);
            var root = go.AddComponent<InventoryRoot>();
            GameObject bag = Obj("PlayerInventory", go.transform);
            var ui = bag.AddComponent<PlayerInventoryUIController>();
            Set(ui, "m_SlotsRoot", Obj("Slots", bag.transform).transform);
            Set(ui, "m_SlotPrefab", Slot());
            Set(root, "m_PlayerInventoryUI", ui);
            // The chosen item's hint, with the keys that use, raise and lower it.
            var hint = Obj("PlayerInventoryHint", go.transform).AddComponent<PlayerInventoryHint>();
            foreach (string button in new[] { "m_AcceptButton", "m_UpButton", "m_DownButton" })
                Set(hint, button, Key(Obj(ObjectName(button), hint.transform)).gameObject);
            Set(root, "m_PlayerInventoryHint", hint);
            Set(root, "m_ToggleInventoryModeHint", Key(Obj("ToggleInventoryModeHint", go.transform)));
            return root;
        }

        // A key hint that shows the name of its action's key.
        static KeyHint Key(GameObject go)
        {
            var key = go.AddComponent<KeyHint>();
            Set(key, "m_IsShowKeyHintText", true);
            Set(key, "m_HintText", MenuScenes.Label(go.transform, "Key", "", true));
            return key;
        }

        // A slot of the bag: the item's icon and its count.
        static PlayerInventorySlotUI Slot()
        {
            GameObject go = Prefab("InventorySlot");
            var slot = go.AddComponent<PlayerInventorySlotUI>();
            Set(slot, "m_ItemCountText", MenuScenes.Label(go.transform, "Count", "", true));
            // The slot's key (1 to 0).
            GameObject keyRoot = Obj("KeyHintRoot", go.transform);
            Set(slot, "m_KeyHintRoot", keyRoot);
            Set(slot, "m_KeyHint", Key(Obj("KeyHint", keyRoot.transform)));
            FillTree(go);
            return slot;
        }

        // The effects on the player, an icon each: the art is missing, so each icon that Data/Effects names is a blank
        // sprite under its name.
        static PlayerUIBehaviour Effects(Transform uiRoot)
        {
            var effects = new XmlDocument();
            effects.LoadXml(Resources.Load<TextAsset>("Data/Effects").text);
            foreach (XmlAttribute icon in effects.SelectNodes("//@icon"))
                Resources.Add(icon.Value, SessionObjects.Mark(Path.GetFileName(icon.Value)));
            var root = Obj("EffectsRoot", uiRoot).AddComponent<EffectsRoot>();
            Set(root, "m_EffectUIPrefab", EffectIcon());
            return root;
        }

        // An effect's icon: it fades in and out (its CanvasGroup); its description, the effect's name, shows for a few
        // seconds and then folds away (its LayoutElement), text and all. No layout group sizes the description, so it
        // has the folded width from the start and folds by its scale.
        static EffectUI EffectIcon()
        {
            GameObject go = Prefab("EffectUI");
            go.AddComponent<CanvasGroup>();
            var icon = go.AddComponent<EffectUI>();
            var description = (RectTransform)Obj("EffectDescription", go.transform).transform;
            description.gameObject.AddComponent<LayoutElement>();
            description.sizeDelta = new Vector2(0f, 20f);
            Set(icon, "m_EffectDescription", description);
            Set(icon, "m_EffectDescriptionText", MenuScenes.Label(description, "Text", "", true));
            FillTree(go);
            return icon;
        }

        // Notifications: items got, skills, thoughts and speech, and the bars of stamina and of actions in progress.
        static PlayerUIBehaviour Notifications(Transform uiRoot)
        {
            var notifications = Obj("PlayerNotifications", uiRoot).AddComponent<PlayerNotifications>();
            Set(notifications, "m_BarPrefab", StatBar());
            return notifications;
        }

        // A bar's prefab: its background, its value and the part it is about to lose.
        internal static StatBarController StatBar()
        {
            GameObject bar = Prefab("StatBar");
            bar.AddComponent<CanvasGroup>();
            var controller = bar.AddComponent<StatBarController>();
            foreach (string part in new[] { "m_BgRect", "m_MainBarRect", "m_AllocateBarRect" })
                Set(controller, part, Obj(ObjectName(part), bar.transform).AddComponent<Image>().rectTransform);
            FillTree(bar);
            return controller;
        }

        // A UI prefab: an object out of the scene, for the game to instantiate.
        public static GameObject Prefab(string name)
        {
            GameObject go = EngineLoop.NewPrefab(name);
            go.AddComponent<RectTransform>();
            return go;
        }
    }
}
