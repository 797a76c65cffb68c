// The fight's part of the world: the creatures of the zones near the start ("MutantCrab", "Wolf", group "Creatures";
// the far zone's "Phantom" too) with their parts, detection, bite and animator controller; the start tile's creature
// place; what they drop; the hit's effect ("Punch"); the players' side of a fight (the hand that hits, and the
// Attractor that tells creatures how far they see the player and that they hunt it). The art is missing.
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using UnityEngine.AI;
using static Host.SceneBuilder;

namespace Host
{
    public static class Creatures
    {
        public const string Crab = "MutantCrab", Wolf = "Wolf", Phantom = "Phantom";

        public static void Register(PrefabStorage storage, IEnumerable<NetIdentity> players)
        {
            WorldPrefabs.AddToGroup(storage, "Creatures", Creature(Crab), Creature(Wolf), PhantomCreature());
            WorldPrefabs.AddToGroup(storage, "Buildables", Trap("SimpleTrap"));
            WorldPrefabs.AddToGroup(storage, "Pool", HitEffect("Punch"));
            // The start tile's creature place, away from the players' start places.
            foreach (NetIdentity tile in WorldPrefabs.Group(storage, "Tiles"))
                if (tile.name == "Start-2")
                    tile.GetComponent<TileTemplate>().creaturesPositions.Add(new Vector3(-12f, 0f, -10f));
            foreach (NetIdentity player in players)
                Fighter(player.gameObject);
            // The project's layer collision matrix: items (on the "Usable" layer) pass through the players, so that a
            // throw leaves the thrower's hand.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Usable"), LayerMask.NameToLayer("Player"));
        }

        // A creature: its stats, its walker (agent and controller), its animator and control, its eyes ("Detection"),
        // its bite (the attack state's trigger) and its loot.
        internal static NetIdentity Creature(string id) => Creature<Creature, CreatureControl>(id);

        internal static NetIdentity Creature<TCreature, TControl>(string id) where TCreature : Creature where TControl : CreatureControl
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.layer = LayerMask.NameToLayer("Enemy");
            go.tag = "Enemy";
            go.AddComponent<NetIdentity>();
            var creature = go.AddComponent<TCreature>();
            creature.id = id;
            // It bites from where it stops within its attack range: within the reach of the player's knife (1.5 m).
            Set(creature, "stats", WorldPrefabs.Stats(new Dictionary<StatType, float>
            {
                { StatType.Health, 60f }, { StatType.HealthMax, 60f }, { StatType.Speed, 4f }, { StatType.Detection, 15f },
                { StatType.AttackRange, 1.3f }, { StatType.SprintRange, 0f }, { StatType.EscapeHealth, 10f },
                { StatType.DamageMin, 4f }, { StatType.DamageMax, 6f }, { StatType.Satiety, 50f }, { StatType.SatietyMax, 100f },
                { StatType.DamageModifier, 100f }, { StatType.Experience, 10f },
            }));
            // It bites back at what hits it.
            Set(creature, "attacksTemporaryEnemies", true);
            creature.drops = new List<ItemDrop> { new ItemDrop { id = "RawMeat", chance = 100 } };
            go.AddComponent<NetTransformBehaviour>();
            var agent = go.AddComponent<NavMeshAgent>();
            agent.speed = 3f;
            agent.radius = 0.5f;
            agent.stoppingDistance = 1.2f;
            var body = go.AddComponent<CharacterController>();
            body.radius = 0.5f;
            body.height = 1.4f;
            body.center = new Vector3(0f, 0.7f, 0f);
            go.AddComponent<Animator>();
            go.AddComponent<NetAnimatorBehaviour>();
            go.AddComponent<TControl>();
            go.AddComponent<Sound>();
            go.AddComponent<Attractor>();
            // Its mark on the map and the minimap, with its distance, once it is tamed or hunts a player (CreatureMapObject
            // decides).
            Set(go.AddComponent<CreatureMapObject>(), "m_MapObjectViewType", MapObjectViewType.IconClampedWithDistance);
            var eyes = new GameObject("Detection", typeof(SphereCollider), typeof(AIDetection));
            eyes.transform.SetParent(go.transform, false);
            eyes.GetComponent<SphereCollider>().isTrigger = true;
            eyes.layer = LayerMask.NameToLayer("Ignore Raycast");
            var bite = new GameObject("Bite", typeof(BoxCollider), typeof(AttackTrigger));
            bite.transform.SetParent(go.transform, false);
            bite.transform.localPosition = new Vector3(0f, 0.4f, 1.2f);
            bite.GetComponent<BoxCollider>().size = new Vector3(1f, 0.8f, 2f);
            Controller(go.GetComponent<Animator>(), "Bite");
            FillTree(go);
            LeaveFollowerUnset(creature);
            return go.GetComponent<NetIdentity>();
        }

        // The far zones' creature: the phantom shows (its model) and acts only at night; one that a crystal calls up
        // goes after its time (CreatureDelayedDeath).
        static NetIdentity PhantomCreature()
        {
            NetIdentity phantom = Creature(Phantom);
            Fill(phantom.gameObject.AddComponent<AIPhantom>());
            phantom.gameObject.AddComponent<CreatureDelayedDeath>();
            return phantom;
        }

        // The effect that every peer plays where a hit lands.
        static NetIdentity HitEffect(string id)
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.AddComponent<NetIdentity>();
            go.AddComponent<VisualEffect>();
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // The follower is the code's to find (Creature.Follower): a creature's prefab leaves it unset.
        internal static void LeaveFollowerUnset(Creature creature)
        {
            Object.DestroyImmediate(creature.m_Follower.gameObject);
            creature.m_Follower = null;
        }

        // The creature's controller: it idles and walks (Speed), bites (its attack opens the bite's trigger for 0.2 s at
        // 40% of the state), eats while Eat is set, is stunned.
        static void Controller(Animator animator, string bite)
        {
            var controller = new RuntimeAnimatorController { name = "Creature", defaultState = "Idle" };
            Animators.State(controller, "Idle", 1f);
            foreach (string attack in new[] { "Attack", "AttackSprint" })
                Animators.State(controller, attack, 1f, attack, Animators.Behaviour<AttackState>(s =>
                {
                    s.parameter = "AttackVariant";
                    s.variants = 2;
                    s.triggersNames = new List<string> { bite };
                    s.variantsTrigger = new List<int> { 0, 0 };
                    s.activateTimes = new List<float> { 0.4f, 0.4f };
                }));
            Animators.State(controller, "Eat", 1f, whileBool: "Eat");
            Animators.State(controller, "Stun", 1f, "Stun");
            animator.runtimeAnimatorController = controller;
        }

        // A trap that the build menu places: its area is the trigger that catches what walks in (the trap's effect of
        // its id, Data/Effects.xml), its one level's model, its cost (2 wood, 1 stone); it springs (Attack) and goes.
        internal static NetIdentity Trap(string id)
        {
            GameObject go = EngineLoop.NewPrefab(id);
            go.AddComponent<NetIdentity>();
            go.AddComponent<NetTransformBehaviour>();
            go.AddComponent<Sound>();
            var springs = new RuntimeAnimatorController { name = "Trap", defaultState = "Idle" };
            Animators.State(springs, "Idle", 1f);
            Animators.State(springs, "Attack", 0.5f, "Attack");
            go.AddComponent<Animator>().runtimeAnimatorController = springs;
            go.AddComponent<NetAnimatorBehaviour>();
            var area = go.AddComponent<CapsuleCollider>();
            area.isTrigger = true;
            area.radius = 1f;
            area.height = 2f;
            area.center = new Vector3(0f, 1f, 0f);
            var trap = go.AddComponent<Trap>();
            trap.id = id;
            Set(trap, "m_Costs", new[] { Buildables.Cost(2, 1) });
            var level = new GameObject("Level1", typeof(Animator), typeof(MeshRenderer));
            level.transform.SetParent(go.transform, false);
            Set(trap, "m_Levels", new[] { level.GetComponent<Animator>() });
            FillTree(go);
            return go.GetComponent<NetIdentity>();
        }

        // A player in a fight: the hand whose trigger the attack's events open (slot 0 of the model's AnimationHealper),
        // and the Attractor that makes the player the creature's easy prey within its sight.
        static void Fighter(GameObject player)
        {
            // On the players' layer, its detection sphere out of the rays (a creature's view of its prey is clear).
            player.layer = LayerMask.NameToLayer("Player");
            player.transform.Find("Detection").gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            var hand = new GameObject("Hand", typeof(BoxCollider));
            hand.transform.SetParent(player.transform, false);
            hand.transform.localPosition = new Vector3(0f, 1f, 0.8f);
            hand.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 1.2f);
            player.GetComponentInChildren<AnimationHealper>(true).HitColliders.Add(hand.GetComponent<BoxCollider>());
            Set(player.GetComponent<Attractor>(), "Enemies", new List<AttractorEnemy>
            {
                new AttractorEnemy { ID = Crab, Type = TargetType.EasyEnemy, VisionRadius = 15f, SmellRadius = 10f, TouchRadius = 2.5f },
                new AttractorEnemy { ID = Wolf, Type = TargetType.EasyEnemy, VisionRadius = 15f, SmellRadius = 10f, TouchRadius = 2.5f },
            });
        }
    }
}
