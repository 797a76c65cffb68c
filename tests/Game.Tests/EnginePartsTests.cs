using System.Linq;
using Host;
using Transport;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using static Game.Tests.MenuTests;
using static Game.Tests.NewGameTests;

namespace Game.Tests
{
    // The engine's parts that the game's logic rests on, through the game's own classes: the character's animator states
    // (PlayerControl, AttackStateAnimation, AnimationHealper's events), the ground that the player's LocalNavMeshBuilder
    // bakes from the tiles' NavMeshSourceTag, and ChannelBuffer's real-time delay.
    public class EnginePartsTests
    {
        // A new game up to the spawned player, standing in the generated world.
        static PlayerControl SpawnedPlayer() =>
            (PlayerControl)EnterWorld(() => ((PlayerControl)Player.Players[0].Control).Standing, settle: true).Control;

        [Fact]
        public void AnAttackEndsSoThePlayerMovesAndAttacksAgainAndAThrowCompletes()
        {
            using (new TempHome())
            {
                PlayerControl control = SpawnedPlayer();

                // What the left mouse button calls once the HUD is shown.
                control.Input_OnAttack();
                Assert.False(control.CanMove);
                Assert.False(control.CanAttack);
                Program.Frames(60);
                Assert.True(control.CanMove);
                Assert.True(control.CanAttack);

                bool thrown = false;
                control.AuthThrow(() => thrown = true);
                Assert.False(control.CanAttack);
                Program.Frames(60);
                Assert.True(thrown);
                Assert.True(control.CanAttack);
            }
        }

        [Fact]
        public void AnAgentWalksStraightToAPointOnTheGroundThatThePlayerBakes()
        {
            using (new TempHome())
            {
                Vector3 start = SpawnedPlayer().transform.position;
                var walker = new GameObject("Walker");
                walker.transform.position = start + new Vector3(2f, 0.5f, 0f);
                NavMeshAgent agent = walker.AddComponent<NavMeshAgent>();
                Program.Frames(1);
                Assert.True(agent.isOnNavMesh);

                Vector3 point = start + new Vector3(8f, 0f, 6f);
                Assert.True(agent.SetDestination(point));
                Program.Frames(60);
                Assert.True(agent.hasPath);
                Program.Frames(120);
                Assert.False(agent.hasPath);
                Assert.Equal(point, walker.transform.position);
            }
        }

        class CountingConnection : NetworkConnection
        {
            public int Sent;

            public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
            {
                Sent++;
                error = 0;
                return true;
            }
        }

        [Fact]
        public void ABufferedMessageGoesOutOnceItsDelayHasPassedInTheFramesRun()
        {
            var connection = new CountingConnection();
            // The delay of a Steam connection's reliable channels.
            var buffer = new ChannelBuffer(connection, 1200, 0, true, true) { maxDelay = 0.1f };
            buffer.SendInternalBuffer();
            buffer.SendBytes(new byte[8], 8);

            buffer.CheckInternalBuffer();
            Assert.Equal(0, connection.Sent);
            for (int i = 0; i < 7; i++)
                EngineLoop.RunFrame(Program.FrameTime);
            buffer.CheckInternalBuffer();
            Assert.Equal(1, connection.Sent);
        }
    }
}
