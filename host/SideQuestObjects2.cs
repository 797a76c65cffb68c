// More side quests' tiles: the prisoners' shooting range (SideQuest-1: its generator, turret and collapse), the notes of
// the lost future (SideQuest-3), the generator's door (SideQuest-5) and the madness house (SideQuest-6: the lever, the
// junk pile, the trap). Their art is missing.
using System.Collections.Generic;
using BrandNewUI;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class SideQuestObjects
    {
        // These tiles, and the range's target that its conveyor brings.
        static void RegisterMore(PrefabStorage storage)
        {
            WorldPrefabs.AddToGroup(storage, "Tiles", SideQuest1(), SideQuest3(), SideQuest5(), SideQuest6());
            WorldPrefabs.AddToGroup(storage, "Buildables", Target());
            // The torch that sets the madness house's junk pile on fire.
            WorldPrefabs.AddToGroup(storage, "Items", Items.Item("Torch", ItemType.Weapon, 1, new[] { ItemTag.Incendiary }));
            Items.SetFakeObject(storage, "Torch", Items.Fake("Torch"));
        }

        // The shooting range (S1Prisoners): its generator powers the range's terminals; the turret, raised at its
        // terminal, fires at the collapse in the corridor (a missile once the weapon's terminal chose missiles); the
        // collapse falls, its fall cuts the generator, and the way to the prisoners' cell is free.
        static NetIdentity SideQuest1()
        {
            TileTemplate tile = Tile("SideQuest-1");
            var generator = Terminal<SideQuest1.TerminalController>(tile, "RangeGenerator", new Vector3(0f, 0f, 4f), TerminalState.Active);
            Set(generator, "m_Lights", new[] { Obj("Lamp", generator.transform).AddComponent<Light>() });
            var turret = Turret(tile, new Vector3(0f, 0f, 8f));
            var changer = Terminal<SideQuest1.TurretWeaponChangerTerminal>(tile, "WeaponChanger", new Vector3(3f, 0f, 4f), TerminalState.NonActive);
            Set(changer, "turret", turret);
            Set(changer, "m_Rocketmode", new[] { "Dialog:S1Prisoners:Missiles" });
            Set(changer, "m_Machingunmode", new[] { "Dialog:S1Prisoners:Machinegun" });
            var conveyor = Terminal<SideQuest1.TargetConveyor>(tile, "TargetConveyor", new Vector3(6f, 0f, 4f), TerminalState.NonActive);
            // It brings its targets out before the turret, on the ground.
            Set(conveyor, "m_TargetPosition", Point(conveyor.transform, "TargetPosition", new Vector3(0f, -1f, 8f)));
            // The prisoners call from their cell until the generator fails.
            var speaker = Terminal<SideQuest1.PrisonersSpeaker>(tile, "PrisonersSpeaker", new Vector3(0f, 0f, 20f), TerminalState.Active);
            Set(speaker, "dmz", new[] { "Dialog:S1Prisoners:Msg1", "Dialog:S1Prisoners:Msg2" });
            // Heard as subtitles by the player in the corridor and the cell.
            var corridor = new GameObject("SubtitlesArea", typeof(BoxCollider), typeof(SubtitlesArea));
            corridor.transform.SetParent(speaker.transform, false);
            corridor.GetComponent<BoxCollider>().isTrigger = true;
            corridor.GetComponent<BoxCollider>().size = new Vector3(10f, 4f, 16f);
            Set(speaker, "SubtitlesArea", corridor.GetComponent<SubtitlesArea>());
            Set(generator, "m_Terminals", new global::Terminal[]
            {
                Terminal<SideQuest1.TurretControllerTerminal>(tile, "TurretController", new Vector3(-3f, 0f, 4f), TerminalState.NonActive),
                changer, conveyor, speaker,
            });

            // The collapse blocks the corridor, 6 m before the turret; a turret's target.
            var collapse = WorldObjects.AddTerminal<SideQuest1.Collapse>(tile, "Collapse", new Vector3(0f, 0f, 14f));
            collapse.gameObject.layer = LayerMask.NameToLayer("Default");
            collapse.gameObject.tag = "Enemy";
            collapse.GetComponent<BoxCollider>().size = new Vector3(6f, 3f, 1f);
            collapse.gameObject.AddComponent<CollapseGetHitHandler>();
            collapse.gameObject.AddComponent<NetAnimatorBehaviour>();
            var falls = new RuntimeAnimatorController { name = "Collapse", defaultState = "Idle" };
            Animators.State(falls, "Idle", 1f);
            Animators.State(falls, "Destroy", 2f, "Destroy");
            collapse.gameObject.AddComponent<Animator>().runtimeAnimatorController = falls;
            Obj("Stones", collapse.transform).AddComponent<MeshRenderer>();
            Set(collapse, "m_TerminalController", generator);
            Set(collapse, "m_CollapseSolid", Obj("Solid", collapse.transform).AddComponent<MeshRenderer>());
            // The corridor's ceiling over it fades once it falls.
            var ceiling = WorldObjects.AddTerminal<SideQuest1.CollapseObserver>(tile, "Ceiling", new Vector3(0f, 3f, 14f));
            ceiling.GetComponent<BoxCollider>().enabled = false;
            Set(ceiling, "m_collapse", collapse);
            var fade = Obj("CeilingFade", ceiling.transform).AddComponent<MeshRenderer>();
            fade.sharedMaterials = new[] { new Material((Shader)null) { name = "Ceiling" } };
            Set(ceiling, "m_CeilingFade", fade);

            // The prisoners' cell behind it: walked in, it ends the quest.
            var cell = WorldObjects.AddTerminal<QuestEventTriggerNotify>(tile, "PrisonersCell", new Vector3(0f, 0f, 18f));
            WalkIn(cell, new Vector3(6f, 3f, 3f));
            Set(cell, "m_QuestEventType", TaskDependency.DependencyType.QuestEvent);
            Set(cell, "m_QuestEventID", "S1PrisonersFound");
            return Finish(tile);
        }

        // The range's turret, looking north: it rises (its animator's Activating event), aims at the tagged targets
        // within 15 m and fires its bullets and missiles, then sinks (Deactivating).
        static SideQuest1.Turret Turret(TileTemplate tile, Vector3 at)
        {
            var turret = WorldObjects.AddTerminal<SideQuest1.Turret>(tile, "Turret", at);
            turret.gameObject.layer = LayerMask.NameToLayer("Default");
            turret.GetComponent<BoxCollider>().size = Vector3.one;
            turret.gameObject.AddComponent<SideQuest1.TurretEvents>();
            turret.gameObject.AddComponent<NetAnimatorBehaviour>();
            var rises = new RuntimeAnimatorController { name = "Turret", defaultState = "Idle" };
            Animators.State(rises, "Idle", 1f);
            Animators.Events(Animators.State(rises, "Activating", 1f, "Activating"), (1f, "Activating", 0));
            Animators.Events(Animators.State(rises, "Deactivating", 1f, "Deactivating"), (1f, "Deactivating", 0));
            turret.gameObject.AddComponent<Animator>().runtimeAnimatorController = rises;
            // Its barrels and missile tube before it, clear of its own box.
            Barrels(turret);
            Set(turret, "m_MissileSpawn", Point(turret.transform, "MissileSpawn", new Vector3(0f, 0.3f, 1f)));
            Set(turret.GetComponent<SideQuest1.ProjectileManager>(), "m_Projectiles", new[]
            {
                Projectile("TurretBullet"),
                Projectile("Missile"),
            });
            return turret;
        }

        // The range's target: a building of one level that the turret aims at (tagged Enemy) and shoots down; dead, it
        // plays its Destroy and fades.
        static NetIdentity Target()
        {
            GameObject go = EngineLoop.NewPrefab("Target");
            go.tag = "Enemy";
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            go.AddComponent<Sound>();
            var body = go.AddComponent<CapsuleCollider>();
            body.radius = 0.5f;
            body.height = 2f;
            body.center = new Vector3(0f, 1f, 0f);
            var target = go.AddComponent<SideQuest1.Target>();
            target.id = "Target";
            Set(target, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float> { { StatType.Health, 20f }, { StatType.HealthMax, 20f } }));
            Set(target, "m_Costs", new[] { Buildables.Cost(0, 0) });
            var falls = new RuntimeAnimatorController { name = "Target", defaultState = "Idle" };
            Animators.State(falls, "Idle", 1f);
            Animators.State(falls, "Destroy", 1f, "Destroy");
            var level = new GameObject("Level1", typeof(Animator), typeof(MeshRenderer));
            level.transform.SetParent(go.transform, false);
            level.GetComponent<Animator>().runtimeAnimatorController = falls;
            Set(target, "m_Levels", new[] { level.GetComponent<Animator>() });
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A turret's barrels (the points its bullets leave from) before it, clear of its own box.
        internal static void Barrels(Component turret)
        {
            Set(turret, "m_LeftBulletPoint", Point(turret.transform, "LeftBulletPoint", new Vector3(-0.3f, 0f, 1f)));
            Set(turret, "m_RightBulletPoint", Point(turret.transform, "RightBulletPoint", new Vector3(0.3f, 0f, 1f)));
        }

        static Transform Point(Transform parent, string name, Vector3 at)
        {
            Transform point = Obj(name, parent).transform;
            point.localPosition = at;
            return point;
        }

        // A projectile prefab that flies straight and hits what is tagged Enemy.
        static LocalProjectile Projectile(string id)
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<SphereCollider>().radius = 0.1f;
            go.AddComponent<TrailRenderer>();
            var projectile = go.AddComponent<LocalProjectile>();
            Set(projectile, "m_PrefabId", id);
            Set(projectile, "m_TargetTags", new List<string> { "Enemy" });
            return projectile;
        }

        // A walk-in box: on the default layer, which the players enter (they pass through the usable layer).
        static void WalkIn(Component trigger, Vector3 size)
        {
            trigger.gameObject.layer = LayerMask.NameToLayer("Default");
            var box = trigger.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
        }

        // The lost future (S3LostFuture): two notes left in the house, each read in its note window.
        static NetIdentity SideQuest3()
        {
            TileTemplate tile = Tile("SideQuest-3");
            Note(tile, "S3FirstNote", new Vector3(-2f, 0f, 4f), "S3FirstNoteRead");
            Note(tile, "S3LastNote", new Vector3(2f, 0f, 4f), "S3LastNoteRead");
            return WithoutScotty(Finish(tile));
        }

        static void Note(TileTemplate tile, string name, Vector3 at, string questEvent)
        {
            var note = Terminal<SideQuest3.Notes>(tile, name, at, TerminalState.Active);
            Set(note, "m_Popup", "Terminal:" + name);
            Set(note, "m_MessageID", "Note:" + name);
            Set(note, "m_Event", questEvent);
        }

        // The note window: the note's title and text.
        public static MovementableSimpleWindow NoteWindow()
        {
            var window = Windows.Window<ObjectWindow>("NoteWindow");
            var view = window.gameObject.AddComponent<BrandNewUI.NoteWindow>();
            Set(view, "m_TitleText", MenuScenes.Label(window.transform, "Title", "", true));
            Set(view, "m_MainText", MenuScenes.Label(window.transform, "Text", "", true));
            return Windows.Finish(window);
        }

        // Out of place, out of time (S5OOPOOT): the door's generator, fed a generator (a quest item, lying on the tile),
        // opens the door; behind it stands the thing that does not belong here.
        static NetIdentity SideQuest5()
        {
            TileTemplate tile = Tile("SideQuest-5");
            tile.objects = new List<ObjectTemplate> { new ObjectTemplate { id = "GeneratorMainQuest", localPosition = new Vector3(-3f, 0f, 0f), localEulerAngles = Vector3.zero } };
            var generator = Terminal<SideQuest5.DoorGenerator>(tile, "DoorGenerator", new Vector3(0f, 0f, 4f), TerminalState.Active);
            Set(generator, "m_Door", Terminal<Door>(tile, "GeneratorDoor", new Vector3(3f, 0f, 8f), TerminalState.NonActive));
            var artefact = Terminal<TerminalCustomQuestEvent>(tile, "Artefact", new Vector3(3f, 0f, 12f), TerminalState.Active);
            Set(artefact, "m_Event", "S5ArtefactFound");
            return WithoutScotty(Finish(tile));
        }

        // Their quest-event terminals activate no Scotty (the hub's item taker): the field that the fill gave them stays
        // empty.
        static NetIdentity WithoutScotty(NetIdentity tile)
        {
            foreach (TerminalCustomQuestEvent terminal in tile.GetComponentsInChildren<TerminalCustomQuestEvent>(true))
            {
                var taker = (Component)typeof(TerminalCustomQuestEvent).GetField("m_ScottyItemTaker",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(terminal);
                Object.DestroyImmediate(taker.gameObject);
                Set(terminal, "m_ScottyItemTaker", null);
            }
            return tile;
        }

        // A door's panel beside its door; used while Active, it opens the door.
        static TerminalDoor DoorPanel(TileTemplate tile, string name, Vector3 at, TerminalState state)
        {
            var panel = Terminal<TerminalDoor>(tile, name + "Panel", at + new Vector3(-1.5f, 0f, 0f), state);
            Set(panel, "m_Doors", new[] { Terminal<Door>(tile, name + "Door", at, TerminalState.NonActive) });
            return panel;
        }

        // The madness house (S6Madness): the lever brings the power back, opening one door and locking the other; the
        // junk pile, set on fire, blows the way to the garage open; the trap at the entrance rings its bell.
        static NetIdentity SideQuest6()
        {
            TileTemplate tile = Tile("SideQuest-6");
            tile.objects = new List<ObjectTemplate> { new ObjectTemplate { id = "Torch", localPosition = new Vector3(-3f, 0f, 10f), localEulerAngles = Vector3.zero } };
            // The lever and the junk pile start in the first of their states (PowerOff, Unbroken).
            var lever = WorldObjects.AddTerminal<SideQuest6.Lever>(tile, "Lever", new Vector3(0f, 0f, 4f));
            lever.gameObject.AddComponent<Animator>();
            Set(lever, "lights", new[] { Obj("Lamp", lever.transform).AddComponent<Light>() });
            Set(lever, "terDoor", DoorPanel(tile, "Hall", new Vector3(-3f, 0f, 8f), TerminalState.NonActive));
            Set(lever, "terDoor2", DoorPanel(tile, "Cellar", new Vector3(3f, 0f, 8f), TerminalState.Active));
            var junk = WorldObjects.AddTerminal<SideQuest6.MadnessExplosiveJunkpile>(tile, "Junkpile", new Vector3(0f, 0f, 12f));
            Set(junk, "m_CrushedDoor", Terminal<Door>(tile, "GarageDoor", new Vector3(0f, 0f, 15f), TerminalState.NonActive));
            Set(junk, "m_ExplosionDelay", 3f);
            Set(junk, "m_ExplosionSound", "RocketExplosion");
            Set(junk, "m_ExplosionDistance", 40f);
            Set(junk, "m_ExplosionDamage", 30f);
            var area = Obj("ExplosionDamageArea", junk.transform).AddComponent<SphereCollider>();
            area.isTrigger = true;
            area.radius = 4f;
            Set(junk, "m_ExplosionDamageArea", area);
            foreach (string crushed in new[] { "m_CrushedUnderground", "m_CrushedFloor" })
            {
                GameObject part = Obj(ObjectName(crushed), junk.transform);
                part.SetActive(false);
                Set(junk, crushed, part);
            }
            var trap = WorldObjects.AddTerminal<SideQuest6.Trap>(tile, "Trap", new Vector3(0f, 0f, -4f));
            WalkIn(trap, new Vector3(2f, 2f, 2f));
            Set(trap, "m_State", TerminalState.NonActive);
            MadnessBarrel(tile);
            return Finish(tile);
        }
    }
}
