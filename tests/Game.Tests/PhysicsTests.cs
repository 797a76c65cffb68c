using System.Linq;
using System.Reflection;
using BrandNewUI;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The engine stand-in's physics under the game's own classes, in a new game's world.
    public class PhysicsTests
    {
        // Hosts a new game and picks Anna, up to her spawn.
        static Player SpawnPlayer() => EnterWorld(settle: true);

        static GameObject Ground(Vector3 top)
        {
            var ground = new GameObject("Ground", typeof(BoxCollider));
            ground.GetComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
            ground.transform.position = top + Vector3.down * 0.5f;
            return ground;
        }

        [Fact]
        public void ThePlayerFallsOntoTheGroundAndStandsOnIt()
        {
            using (new TempHome())
            {
                Player player = SpawnPlayer();
                Vector3 start = player.transform.position;
                Ground(start);
                player.transform.position = start + Vector3.up * 2f;

                for (int i = 0; i < 60; i++)
                {
                    player.Control.AuthMove(Vector3.back, 1f);
                    Host.Program.Frames(1);
                }

                // The character's capsule (2 m high, centred 1 m above its position: its feet) stands on the ground.
                Assert.True(player.Control.IsGrounded);
                Assert.Equal(start.y, player.transform.position.y, 3);
            }
        }

        [Fact]
        public void TheSelectorChoosesTheItemInReachUnlessAWallStandsBetween()
        {
            using (new TempHome())
            {
                Player player = SpawnPlayer();
                // The start tile's creatures go: a pet is usable, and a creature's eyes (a trigger about it) overlap the
                // player, nearer than any item.
                foreach (Creature creature in Object.FindObjectsOfType<Creature>())
                    creature.LocalClient.RequestDelete(creature.UID, null, true);
                // The pointer's selector as the HUD shows it (after the tutorial's choice), overlapping every layer.
                Selector selector = Object.FindObjectOfType<PlayerUIRoot>().GetComponentInChildren<Selector>(true);
                typeof(Selector).GetField("m_UsableOverlapMask", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(selector, (LayerMask)~0);
                selector.gameObject.SetActive(true);
                Vector3 at = player.transform.position;
                Item(at + new Vector3(1.9f, 0f, 0f));
                ItemUsable near = Item(at + new Vector3(0f, 0f, 1.2f));
                Host.Program.Frames(10);
                Assert.Same(near, player.SecondActiveUsable);

                var wall = new GameObject("Wall", typeof(BoxCollider)) { tag = "TheWall" };
                wall.transform.position = at + new Vector3(0f, 1f, 0.7f);
                wall.GetComponent<BoxCollider>().size = new Vector3(1f, 3f, 0.2f);
                Host.Program.Frames(10);
                Assert.NotSame(near, player.SecondActiveUsable);
            }
        }

        [Fact]
        public void TheHandsAttackTriggerHitsWhatItTouchesOnceItIsActive()
        {
            using (new TempHome())
            {
                Player player = SpawnPlayer();
                // A target that moves as creatures do, with a character controller.
                var target = new GameObject("Target", typeof(NetObjects.NetIdentity), typeof(CharacterController)).AddComponent<Dummy>();
                target.transform.position = player.transform.position + new Vector3(0f, 0.5f, 1f);
                var hand = new GameObject("Hand", typeof(BoxCollider));
                hand.transform.SetParent(player.transform, false);
                hand.transform.localPosition = new Vector3(0f, 1f, 0.6f);
                hand.GetComponent<BoxCollider>().size = Vector3.one * 0.3f;
                var attack = hand.AddComponent<AttackTrigger>();
                // The hits that ObjectModel.Hit sends to the player's identity, taken here in place of the player's own
                // handler (the damage that follows is the fight's part).
                var hits = new System.Collections.Generic.List<Transport.ObjModelHitCmd>();
                player.Identity.RegisterCommandHandler<Transport.ObjModelHitCmd>(hits.Add);

                // Until the attack's animation enables it, the hand's collider touches nothing.
                Host.Program.Frames(5);
                Assert.Empty(hits);

                attack.Active(true);
                Host.Program.Frames(5);
                Assert.Equal(target.uid, Assert.Single(hits).HitReceiver);
            }
        }

        [Fact]
        public void AThrownItemFallsAndRestsOnTheGround()
        {
            using (new TempHome())
            {
                Player player = SpawnPlayer();
                Vector3 start = player.transform.position;
                Ground(start);
                // The item's prefab is a thrown thing: a body with a box 0.2 high above its place.
                var item = new Item("EnergyBar", 1);

                ItemModel.Throw(player.Locator.ObjectCreator, item, start + new Vector3(1f, 1.5f, 0f), Quaternion.identity, player.UID, false,
                    new Vector3(2f, 1f, 0f));
                Host.Program.Frames(120);

                ItemModel thrown = Object.FindObjectsOfType<ItemModel>().Single(m => m.gameObject.activeInHierarchy && m.id == "EnergyBar");
                Assert.Equal(start.y, thrown.transform.position.y, 3);
                Assert.True(thrown.transform.position.x > start.x + 1.5f);
                Assert.True(thrown.GetComponent<Rigidbody>().IsSleeping());
            }
        }

        // An item lying in the world, usable by picking it up.
        static ItemUsable Item(Vector3 position)
        {
            var go = new GameObject("Item", typeof(BoxCollider), typeof(ItemModel));
            go.transform.position = position;
            return go.AddComponent<ItemUsable>();
        }
    }
}
