// Taming: the bait and the UI of a creature that took it. The raw meat (the start tile's and the creatures' loot) is
// bait: its Attractor shows it to the wolf as food that tames (Domesticate, CanBeEaten), so a wolf that comes within
// reach of it eats it and is friendly for a while. The creature's panel (CreatureUI, under OtherUIRoot) then shows the tame button
// (a single click tames, within 2 m), and the taming window (WindowType.RenameCreature) names the tamed creature. The
// art is missing: the button's icons are blank sprites named for their state. The panel's mark of the player's target
// lock (Mouse2) is here too.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class TamingObjects
    {
        public const string Bait = "RawMeat";

        public static void Register(PrefabStorage storage)
        {
            foreach (NetIdentity item in WorldPrefabs.Group(storage, "Items"))
                if (item.name == Bait)
                {
                    var attractor = item.gameObject.AddComponent<Attractor>();
                    attractor.Domesticate = true;
                    attractor.CanBeEaten = true;
                    // The wolf notices it within 4 m (and comes for it as it comes for its prey).
                    Set(attractor, "Enemies", new List<AttractorEnemy>
                    {
                        new AttractorEnemy { ID = Creatures.Wolf, Type = TargetType.EasyEnemy, VisionRadius = 4f, SmellRadius = 4f, TouchRadius = 2.5f },
                    });
                }
        }

        // The creature panel's tame button, under a selectable root of its own, and its lock mark.
        public static void Build(PlayerUIRoot uiRoot)
        {
            OtherUIRoot others = QuestObjects.Childs(uiRoot).OfType<OtherUIRoot>().First();
            var panel = (CreatureUI)typeof(OtherUIRoot).GetField("m_CreatureUI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(others);
            GameObject root = panel.transform.Find("DomesticateButtonRoot").gameObject;
            if (root.GetComponent<CustomSelectableRoot>() == null)
                root.AddComponent<CustomSelectableRoot>();
            Set(panel, "m_DomesticateButtonPrefab", TameButton());
            // The mark over the creature that the player's target lock holds.
            GameObject mark = PlayerHud.Prefab("LockOnIcon");
            mark.AddComponent<Image>().sprite = Named("LockOn");
            Set(panel, "m_LockOnPrefab", mark.AddComponent<LockOnIcon>());
            // It pops in from nothing to its full size.
            Set(mark.GetComponent<LockOnIcon>(), "m_ScaleCurve", new AnimationCurve(new Keyframe { time = 0f, value = 0f }, new Keyframe { time = 1f, value = 1f }));
            FillTree(mark);
        }

        static Sprite Named(string name)
        {
            Sprite sprite = BlankSprite();
            sprite.name = name;
            return sprite;
        }

        static DomesticateButton TameButton()
        {
            GameObject go = PlayerHud.Prefab("DomesticateButton");
            var selectable = go.AddComponent<CustomSelectable>();
            Set(selectable, "m_DoubleClickToSubmit", false);
            var button = go.AddComponent<DomesticateButton>();
            // Its icon: disabled until the player stands within reach.
            Sprite disabled = Named("TameDisabled");
            var icon = Obj("MainIcon", go.transform).AddComponent<Image>();
            icon.sprite = disabled;
            Set(button, "m_MainIcon", icon);
            Set(button, "m_DefaultSprite", Named("Tame"));
            Set(button, "m_SelectedSprite", Named("TameSelected"));
            Set(button, "m_DisabledSprite", disabled);
            FillTree(go);
            return button;
        }

        // The taming window: the tamed creature's name (InputFieldSelectable starts the editing), friendly fire, OK.
        public static MovementableSimpleWindow TamingWindow()
        {
            var window = Windows.Window<ObjectWindow>("TamingWindow");
            var taming = window.gameObject.AddComponent<TamingWindow>();
            // The name's field inside the selectable that starts its editing.
            GameObject field = Obj("InputFieldSelectable", window.transform, "BrandNewUI.OutlineSelectable");
            Set(taming, "m_InputFieldSelectable", Get(field, "BrandNewUI.OutlineSelectable"));
            Set(taming, "m_InputField", Obj("InputField", field.transform).AddComponent<InputField>());
            Set(taming, "m_OkButton", MenuScenes.Button(window.transform, "OkButton", "BrandNewUI.OutlineSelectable", "Simple:OK"));
            return Windows.Finish(window);
        }
    }
}
