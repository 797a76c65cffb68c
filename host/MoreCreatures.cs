// The creatures that the quests' places hold, built as host/Creatures.cs builds the zones' ones, with the parts that
// their own code reads: the Yeti in its lair (SideQuest-13, S13LairOfBeast) with its falling rocks and their shadows;
// the Wendigo's place (SideQuest-15, S15Wendigo) with its spawner, the crystals, the torch whose fire it fears and the
// security post's map that opens the place on the map; the
// school (School-1) whose bell calls its zombies; the hub's mutant in the hub's yard (HubYard-1, east of the hub) with
// the blob that it throws, which bursts into crabs; the ruins (Ruins-1) where the Frostguy, the explosive mutant and the
// ghost roam; Isaac asleep below his stairs (IsaacStairs-1), which an item dropped on them wakes.
// The players' Attractor names them as prey, so that they hunt the players. The art is missing.
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using UnityEngine;
using static Host.SceneBuilder;

namespace Host
{
    public static class MoreCreatures
    {
        public const string Yeti = "Yeti", Wendigo = "Wendigo";
        // The zombies: the school's ("Mutant", which the bell calls) and the named ones that the zombie achievement counts.
        static readonly string[] s_Zombies = { "Mutant", "FirstZombie", "SecondZombie", "WomanZombie" };
        public const string HubMutant = "HubMutant", Frostguy = "Frostguy", ExplosiveMutant = "ExplosiveMutant", Ghost = "Ghost";
        public const string Isaac = "Isaac";

        public static void Register(PrefabStorage storage, IEnumerable<NetIdentity> players)
        {
            WorldPrefabs.AddToGroup(storage, "Creatures", YetiCreature(), WendigoCreature(), HubMutantCreature(),
                Creature<FrostguyCreature, CreatureControl>(Frostguy, 80f, 8f, 2.5f), ExplosiveMutantCreature(),
                Creature<GhostCreature, CreatureControl>(Ghost, 40f, 6f, 2.5f), IsaacCreature());
            WorldPrefabs.AddToGroup(storage, "Objects", HubMutantBlob());
            foreach (string zombie in s_Zombies)
                WorldPrefabs.AddToGroup(storage, "Creatures", Zombie(zombie));
            WorldPrefabs.AddToGroup(storage, "Tiles", Lair("SideQuest-13", Yeti, new Vector3(0f, 0f, 10f)), WendigoPlace(), School(),
                Lair("HubYard-1", HubMutant, new Vector3(0f, 0f, 10f)), Ruins(), IsaacsStairs());
            WorldPrefabs.AddToGroup(storage, "Items", WorldPrefabs.Item("WendigoCrystal", ItemType.Quest), WorldPrefabs.Item("SchoolBell", ItemType.Quest));
            foreach (NetIdentity player in players)
            {
                var enemies = (List<AttractorEnemy>)Field(player.GetComponent<Attractor>(), "Enemies");
                foreach (string id in s_Zombies.Concat(new[] { Yeti, Wendigo, HubMutant, Frostguy, ExplosiveMutant, Ghost, Isaac, "Sentinel", "MutantHologram", "WerewolfHologram", "Werewolf" }))
                    enemies.Add(new AttractorEnemy { ID = id, Type = TargetType.EasyEnemy, VisionRadius = 15f, SmellRadius = 10f, TouchRadius = 2.5f });
            }
        }

        static object Field(object target, string name) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        // A creature of the zones' kind with its own stats: health, its bite's damage and reach.
        static NetIdentity Creature<TCreature, TControl>(string id, float health, float damage, float reach) where TCreature : Creature where TControl : CreatureControl
        {
            NetIdentity prefab = Creatures.Creature<TCreature, TControl>(id);
            Set(prefab.GetComponent<Creature>(), "stats", WorldPrefabs.Stats(new Dictionary<StatType, float>
            {
                { StatType.Health, health }, { StatType.HealthMax, health }, { StatType.Speed, 4f }, { StatType.Detection, 15f },
                { StatType.AttackRange, reach }, { StatType.SprintRange, 0f }, { StatType.EscapeHealth, 0f },
                { StatType.DamageMin, damage }, { StatType.DamageMax, damage * 1.5f }, { StatType.Satiety, 50f }, { StatType.SatietyMax, 100f },
                { StatType.DamageModifier, 100f }, { StatType.Experience, health / 6f },
            }));
            return prefab;
        }

        // A tile of its own that holds the creature at its place (generation creates it with the tile's objects).
        static NetIdentity Lair(string tileId, string creature, Vector3 at)
        {
            NetIdentity tile = WorldPrefabs.Tile(tileId, TileType.Custom);
            tile.GetComponent<TileTemplate>().objects = new List<ObjectTemplate>
            {
                new ObjectTemplate { id = creature, localPosition = at, localEulerAngles = Vector3.zero },
            };
            return tile;
        }

        // The Yeti, the guard of its lair: it bites, jumps at its prey (YetiJump: its landing's dust stuns), roars
        // (YetiRoar: rocks fall around its prey) and rages (YetiPowerUp: its body reddens); each skill's state ends its
        // attack. Dead, it drops meat.
        static NetIdentity YetiCreature()
        {
            NetIdentity yeti = Creature<YetiCreature, YetiCreatureControl>(Yeti, 150f, 15f, 3f);
            GameObject go = yeti.gameObject;
            go.GetComponent<Creature>().drops = new List<ItemDrop> { new ItemDrop { id = "RawMeat", chance = 100 } };
            // Its body is a box, not a character controller: its agent moves it, so that where its jump lands and where
            // its guard sets it back it stays.
            Object.DestroyImmediate(go.GetComponent<CharacterController>());
            var box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1.2f, 2f, 1.2f);
            box.center = new Vector3(0f, 1f, 0f);
            Obj("Body", go.transform).AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) };
            // Its landing's dust is its aura: the jump's state switches it on for 0.1 s as it lands (at 85% of the state:
            // the leap takes 0.2 + 0.8 s of its 1.2 s), and it stuns the players within 3 m; the first that it meets
            // switches it off.
            GameObject dust = Obj("JumpDust", go.transform);
            dust.AddComponent<ParticleSystem>();
            var area = dust.AddComponent<SphereCollider>();
            area.isTrigger = true;
            area.radius = 3f;
            area.enabled = false;
            var aura = dust.AddComponent<StaticEffectAura>();
            Set(aura, "m_EffectId", "Stunning");
            Set(aura, "m_Target", AuraTarget.Player);
            dust.AddComponent<AuraTrigger>();
            // It guards its lair: its post is where it was placed.
            go.AddComponent<AIGuard>();
            RuntimeAnimatorController controller = go.GetComponent<Animator>().runtimeAnimatorController;
            Animators.State(controller, "YetiJump", 1.2f, "YetiJump", Animators.Behaviour<AuraTriggerState>(s =>
            {
                s.parameter = "YetiJumpVariant";
                s.variants = 2;
                s.triggersNames = new List<string> { dust.name };
                s.variantsTrigger = new List<int> { 0, 0 };
                s.activateTimes = new List<float> { 0.85f, 0.85f };
            }));
            foreach ((string skill, float length) in new[] { ("YetiRoar", 2.5f), ("YetiPowerUp", 1.5f) })
                Animators.State(controller, skill, length, skill, Animators.Behaviour<AttackState>(s =>
                {
                    s.parameter = skill + "Variant";
                    s.variants = 2;
                    s.triggersNames = new List<string>();
                    s.variantsTrigger = new List<int> { 0, 0 };
                    s.activateTimes = new List<float> { 0.5f, 0.5f };
                }));
            go.GetComponent<YetiCreature>().YetiRock = YetiRock();
            FillTree(go);
            Creatures.LeaveFollowerUnset(go.GetComponent<Creature>());
            return yeti;
        }

        // A rock that the roar brings down from 100 m over 3 s, its shadow growing below it; then it breaks and sinks (its
        // aura and collider go off).
        static GameObject YetiRock()
        {
            GameObject rock = EngineLoop.NewPrefab("YetiRock");
            rock.AddComponent<AudioSource>();
            rock.AddComponent<SphereCollider>().isTrigger = true;
            var breaks = new RuntimeAnimatorController { name = "YetiRock", defaultState = "Idle" };
            Animators.State(breaks, "Idle", 1f);
            Animators.State(breaks, "Break", 1f, "Break");
            rock.AddComponent<Animator>().runtimeAnimatorController = breaks;
            rock.AddComponent<StaticEffectAura>();
            var falls = rock.AddComponent<YetiFallingRock>();
            GameObject shadow = EngineLoop.NewPrefab("YetiRockShadow");
            shadow.AddComponent<Projector>();
            shadow.AddComponent<YetiFallingRockShadow>();
            falls.RockShadow = shadow;
            return rock;
        }

        // The Wendigo: fire (WendigoFire, which the torch's hit sets) makes it burn (IsBurning); when the fire is out it
        // tells the quest that it was fought off and goes away (its teleport's particles, then it is removed).
        static NetIdentity WendigoCreature()
        {
            NetIdentity wendigo = Creature<WendigoCreature, WendigoCreatureControl>(Wendigo, 500f, 10f, 2.5f);
            GameObject go = wendigo.gameObject;
            go.AddComponent<WendigoQuestBehaviour>();
            Animators.State(go.GetComponent<Animator>().runtimeAnimatorController, "Burning", 1f, whileBool: "IsBurning");
            FillTree(go);
            Creatures.LeaveFollowerUnset(go.GetComponent<Creature>());
            return wendigo;
        }

        // The Wendigo's place: the altar whose use wakes it (S15FindTheAltar), its spawner beyond the altar, the torch
        // beside the altar, the basement's generator and the voice that screams; three crystals about the place, shown once
        // it is fought off (each picked up is a FindCrystal step), and the arena's three crystals where they go back (their
        // controller tells the quest when all are back).
        static NetIdentity WendigoPlace()
        {
            NetIdentity place = WorldPrefabs.Tile("SideQuest-15", TileType.Custom);
            TileTemplate tile = place.GetComponent<TileTemplate>();
            tile.objects = new List<ObjectTemplate> { new ObjectTemplate { id = "Torch", localPosition = new Vector3(3f, 0f, 4f), localEulerAngles = Vector3.zero } };
            var altar = WorldObjects.AddTerminal<Terminal>(tile, "WendigoAltar", new Vector3(0f, 0f, 4f));
            Set(altar, "m_State", TerminalState.Active);
            Buildables.SeesUsables(altar);
            Set(altar.gameObject.AddComponent<CustomEventNotifier>(), "m_CustomEventValue", "S15AltarTouched");
            var spawner = WorldObjects.AddTerminal<WendigoSpawner>(tile, "WendigoSpawner", new Vector3(0f, 0f, 12f));
            Set(spawner, "m_WendigoSpawnPosition", Obj("SpawnPosition", spawner.transform).transform);
            Set(spawner, "m_QuestID", "S15Wendigo");
            Set(spawner, "m_QuestStep", "S15FindTheAltar");
            GameObject particles = EngineLoop.NewPrefab("WendigoAppearingParticles");
            particles.AddComponent<ParticleSystem>();
            Set(spawner, "m_AppearingParticlesPrefab", particles.AddComponent<WendigoAppearingParticles>());
            foreach (Vector3 at in new[] { new Vector3(-15f, 0f, -15f), new Vector3(15f, 0f, -15f), new Vector3(0f, 0f, -20f) })
                WorldObjects.AddTerminal<SimpleTileWendigoCrystal>(tile, "WendigoCrystal", at);
            var arena = new List<ArenaWendigoCrystal>();
            for (int i = 0; i < 3; i++)
            {
                var crystal = WorldObjects.AddTerminal<ArenaWendigoCrystal>(tile, "ArenaCrystal", new Vector3(-6f + 6f * i, 0f, 20f));
                Set(crystal, "m_UsableCollider", crystal.GetComponent<BoxCollider>());
                arena.Add(crystal);
            }
            // The basement's generator: restarted, it powers the security post's door panel and starts the basement's
            // sounds. At the place's middle, the voice that screams at the first player who comes.
            var generator = WorldObjects.AddTerminal<WendigoBasementGenerator>(tile, "BasementGenerator", new Vector3(-8f, 0f, 4f));
            var door = WorldObjects.AddTerminal<NewDoor>(tile, "SecurityPostDoor", new Vector3(-12f, 0f, 8f));
            door.gameObject.AddComponent<Animator>();
            var panel = WorldObjects.AddTerminal<NewDoorControlPanel>(tile, "SecurityPostPanel", new Vector3(-12f, 0f, 4f));
            Set(panel, "m_Door", door);
            Set(generator, "m_SecurityPostPanel", panel);
            // Behind the security post's door, its map of the place: used, it opens the place's tile on the user's map.
            var map = WorldObjects.AddTerminal<Terminal>(tile, "SecurityPostMap", new Vector3(-12f, 0f, 12f));
            Set(map, "m_State", TerminalState.Active);
            Buildables.SeesUsables(map);
            Set(map.gameObject.AddComponent<WendigoTileOpener>(), "m_TilesForOpen", new List<string> { "SideQuest-15" });
            var exposition = Obj("ExpositionSound", generator.transform);
            exposition.AddComponent<Sound>();
            Set(exposition.AddComponent<WendigoExpositionSound>(), "m_ExpositionSound", "WendigoExposition");
            Set(generator, "m_ExpositionSounds", new List<WendigoExpositionSound> { exposition.GetComponent<WendigoExpositionSound>() });
            Set(generator, "m_HintText", "Terminal:BasementGenerator");
            Set(generator, "m_WasRestartedKey", "Dialog:S15Wendigo:GeneratorRestarted");
            Set(generator, "m_AlreadyRestartedKey", "Dialog:S15Wendigo:GeneratorAlreadyRestarted");
            var voice = WorldObjects.AddTerminal<WendigoVoiceTrigger>(tile, "WendigoVoice", new Vector3(0f, 0f, 0f));
            voice.gameObject.layer = LayerMask.NameToLayer("Default");
            voice.GetComponent<BoxCollider>().isTrigger = true;
            voice.GetComponent<BoxCollider>().size = new Vector3(6f, 4f, 6f);
            Set(voice, "m_Sound", voice.GetComponent<Sound>());
            Set(voice, "m_ScreamSoundId", "WendigoScream");
            Set(voice, "m_PlayerMindId", "Mind:WendigoScream");
            var controller = WorldObjects.AddTerminal<ArenaWendigoCrystalController>(tile, "ArenaCrystals", new Vector3(0f, 0f, 24f));
            Set(controller, "m_QuestTrigger", "S15CrystalsReturned");
            Set(controller, "m_Crystals", arena.ToArray());
            FillTree(place.gameObject);
            return place;
        }

        // A zombie: it hunts what it sees and bites; dead, it drops meat and counts for the zombie achievement. The school's
        // "Mutant" is a creature of the base kind: the bell sends it a destination, which only the base kind's states go to.
        static NetIdentity Zombie(string id) => id == "Mutant" ? Creature<Creature, CreatureControl>(id, 60f, 6f, 2.5f)
            : Creature<ZombieCreature, CreatureControl>(id, 60f, 6f, 2.5f);

        // The school: its bell (SomethingUsableInSchool), rung, gives its quest item and calls the zombies within 40 m to
        // the school's yard beside it; two of them wander at the far end of the school, beyond their sight of the bell,
        // and the three named ones in its rooms.
        static NetIdentity School()
        {
            NetIdentity school = WorldPrefabs.Tile("School-1", TileType.Custom);
            TileTemplate tile = school.GetComponent<TileTemplate>();
            tile.objects = new List<ObjectTemplate>();
            foreach ((string id, Vector3 at) in new[] { ("Mutant", new Vector3(-15f, 0f, 18f)), ("Mutant", new Vector3(15f, 0f, 18f)),
                ("FirstZombie", new Vector3(-20f, 0f, -20f)), ("SecondZombie", new Vector3(0f, 0f, -22f)), ("WomanZombie", new Vector3(20f, 0f, -20f)) })
                tile.objects.Add(new ObjectTemplate { id = id, localPosition = at, localEulerAngles = Vector3.zero });
            var attractor = WorldObjects.AddTerminal<ZombiesAttractor>(tile, "ZombiesAttractor", new Vector3(4f, 0f, 3f));
            var area = Obj("AttractionArea", attractor.transform).AddComponent<SphereCollider>();
            area.isTrigger = true;
            area.radius = 40f;
            area.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            Set(attractor, "m_AttractionArea", area);
            Set(attractor, "m_AttractionPoint", Obj("AttractionPoint", attractor.transform).transform);
            Set(attractor, "m_SoundId", "SchoolBell");
            var bell = WorldObjects.AddTerminal<SomethingUsableInSchool>(tile, "SchoolBell", new Vector3(0f, 0f, 4f));
            Set(bell, "m_Attractor", attractor);
            Set(bell, "m_ItemId", "SchoolBell");
            Set(bell, "m_Renderer", bell.GetComponent<MeshRenderer>());
            FillTree(school.gameObject);
            return school;
        }

        // The hub's mutant: every 8 s of its hunt it grows a blob in its hand (the static blob under its rib) and throws it
        // at its prey (Throw) or puts it down (Put) when it can't see it; each state ends its attack. It bites too, and
        // counts for the zombie achievement.
        static NetIdentity HubMutantCreature()
        {
            NetIdentity mutant = Creature<HubMutantCreature, HubMutantCreatureControl>(HubMutant, 200f, 12f, 2.5f);
            GameObject go = mutant.gameObject;
            var control = go.GetComponent<HubMutantCreatureControl>();
            control.Arm = Obj("Arm", go.transform).transform;
            control.Arm.localPosition = new Vector3(0.6f, 1.5f, 0.6f);
            control.Rib = Obj("Rib", go.transform).transform;
            Obj("Blob", control.Rib).AddComponent<HubMutantBlobStaticScript>();
            Set(go.GetComponent<HubMutantCreature>(), "Arm", control.Arm);
            RuntimeAnimatorController controller = go.GetComponent<Animator>().runtimeAnimatorController;
            foreach (string skill in new[] { "Throw", "Put" })
                Animators.State(controller, skill, 1.6f, skill, Animators.Behaviour<AttackState>(s =>
                {
                    s.parameter = skill + "Variant";
                    s.variants = 2;
                    s.triggersNames = new List<string>();
                    s.variantsTrigger = new List<int> { 0, 0 };
                    s.activateTimes = new List<float> { 0.5f, 0.5f };
                }));
            FillTree(go);
            Creatures.LeaveFollowerUnset(go.GetComponent<Creature>());
            return mutant;
        }

        // The thrown blob: a body that flies; where it lands on the ground or a player it bursts (acid on the players
        // within 2 m, two MutantCrabs), and goes 3 s later.
        static NetIdentity HubMutantBlob()
        {
            GameObject go = EngineLoop.NewPrefab("HubMutantBlob");
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().radius = 0.3f;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Sound>();
            var blob = go.AddComponent<HubMutantBlobScript>();
            Set(blob, "m_Mask", (LayerMask)LayerMask.GetMask("Ground", "Player"));
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // The explosive mutant: once it hunts, it glows and blows up 8 s later (or falls and blows up when it reaches its
        // prey: Fall, whose end calls AuthFallAnimationComplete), hurting players and creatures within 6 m
        // (ExplosionMutantBlast).
        static NetIdentity ExplosiveMutantCreature()
        {
            NetIdentity mutant = Creature<ExplosiveMutantCreature, ExplosiveMutantControl>(ExplosiveMutant, 60f, 0f, 2.5f);
            GameObject go = mutant.gameObject;
            var body = Obj("Body", go.transform);
            body.AddComponent<MeshRenderer>();
            body.AddComponent<MaterialColorChanger>();
            var creature = go.GetComponent<ExplosiveMutantCreature>();
            Set(creature, "m_HuntExplosionDelay", 8f);
            Set(creature, "m_ExplosionRadius", 6f);
            Set(creature, "m_ExplosionDamage", 40f);
            Set(creature, "m_ExplosionForce", 10f);
            Animators.Events(Animators.State(go.GetComponent<Animator>().runtimeAnimatorController, "Fall", 1f, "Fall"), (1f, "AuthFallAnimationComplete", 0));
            FillTree(go);
            Creatures.LeaveFollowerUnset(creature);
            return mutant;
        }

        // The ruins: the Frostguy, the explosive mutant and the ghost, each at a corner, out of each other's sight.
        static NetIdentity Ruins()
        {
            NetIdentity ruins = WorldPrefabs.Tile("Ruins-1", TileType.Custom);
            ruins.GetComponent<TileTemplate>().objects = new List<ObjectTemplate>
            {
                new ObjectTemplate { id = Frostguy, localPosition = new Vector3(-18f, 0f, -18f), localEulerAngles = Vector3.zero },
                new ObjectTemplate { id = ExplosiveMutant, localPosition = new Vector3(18f, 0f, -18f), localEulerAngles = Vector3.zero },
                new ObjectTemplate { id = Ghost, localPosition = new Vector3(0f, 0f, 18f), localEulerAngles = Vector3.zero },
            };
            return ruins;
        }

        // Isaac: a giant whose creature sleeps (disabled) until he is woken; he climbs his stairs (Climb, then Climb2 at
        // each step's top) and then hunts as a creature.
        static NetIdentity IsaacCreature()
        {
            NetIdentity isaac = Creature<Creature, CreatureControl>(Isaac, 400f, 20f, 3f);
            GameObject go = isaac.gameObject;
            var giant = go.AddComponent<global::Isaac>();
            Set(giant, "Animator", go.GetComponent<Animator>());
            Set(giant, "Creature", go.GetComponent<Creature>());
            RuntimeAnimatorController controller = go.GetComponent<Animator>().runtimeAnimatorController;
            Animators.State(controller, "Climb", 1f, "Climb");
            Animators.State(controller, "Climb2", 1f, "Climb2");
            FillTree(go);
            Creatures.LeaveFollowerUnset(go.GetComponent<Creature>());
            return isaac;
        }

        // Isaac's place: he lies at the stairs' foot; the stairs' step (a trigger on the default layer, which items fall
        // into) wakes him when an item lands on it, and their path leads him up and over to the players' side.
        static NetIdentity IsaacsStairs()
        {
            NetIdentity place = WorldPrefabs.Tile("IsaacStairs-1", TileType.Custom);
            TileTemplate tile = place.GetComponent<TileTemplate>();
            tile.objects = new List<ObjectTemplate> { new ObjectTemplate { id = Isaac, localPosition = new Vector3(0f, 0f, 16f), localEulerAngles = Vector3.zero } };
            var stairs = new GameObject("IsaacStairs", typeof(BoxCollider), typeof(IsaacStairs));
            stairs.transform.SetParent(tile.transform, false);
            stairs.transform.localPosition = new Vector3(0f, 0.5f, 2f);
            stairs.GetComponent<BoxCollider>().isTrigger = true;
            stairs.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 4f);
            var path = new List<Transform>();
            foreach (Vector3 at in new[] { new Vector3(0f, 0f, 16f), new Vector3(0f, 4f, 12f), new Vector3(0f, 0f, 6f) })
            {
                var point = new GameObject("PathPoint").transform;
                point.SetParent(tile.transform, false);
                point.localPosition = at;
                path.Add(point);
            }
            stairs.GetComponent<IsaacStairs>().Path = path.ToArray();
            FillTree(place.gameObject);
            return place;
        }
    }
}
