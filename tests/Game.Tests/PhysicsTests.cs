using System.Linq;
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
        static Player SpawnPlayer()
        {
            HostNewGame();
            Do("dclick Anna");
            Until(() => Object.FindObjectOfType<PlayerSelectionController>().HasSelectedPlayer());
            Do("dclick AcceptButton");
            Until(() => Player.Players.Count > 0 && Player.Players[0].isActiveAndEnabled);
            Host.Program.Frames(Host.Program.SettleFrames);
            return Player.Players.Single();
        }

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
                    player.Control.AuthMove(Vector3.forward, 1f);
                    Host.Program.Frames(1);
                }

                // The character's capsule (2 m high, centred on its position) stands on the ground.
                Assert.True(player.Control.IsGrounded);
                Assert.Equal(start.y + 1f, player.transform.position.y, 3);
            }
        }
    
        [Fact]
        public void AnItemInReachIsUsableUnlessAWallStandsBetween()
        {
            using (new TempHome())
            {
                Player player = SpawnPlayer();
                ItemUsable item = Item(player.transform.position + new Vector3(1.8f, 0f, 0f));
                Assert.True(item.CanBeUsedBy(player));

                var wall = new GameObject("Wall", typeof(BoxCollider)) { tag = "TheWall" };
                wall.transform.position = player.transform.position + new Vector3(0.9f, 1f, 0f);
                wall.GetComponent<BoxCollider>().size = new Vector3(0.2f, 3f, 3f);
                Assert.False(item.CanBeUsedBy(player));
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
