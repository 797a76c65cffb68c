/*
 * Tests the network layer: the bytes of a command, the sizes of packed integers, how nulls and
 * overruns read back, and messages sent over a pair of connections, including fragmented ones and
 * ones over 64 KB. ConnectedPair builds two LoopbackConnections where the sender's TransportSend
 * passes each packet straight to the receiver's TransportReceive. A Send therefore runs through
 * framing, channels and fragments and reaches the registered handler before it returns, with no
 * sockets. The receiver needs the Fragment handler registered for split messages to be joined
 * again.
 */
using System;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TransportTests
    {
        [Fact]
        public void CmdRoundTripKeepsHeaderAndCompressedRotation()
        {
            // The largest component (y) is negative, so the writer flips the sign: the rotation
            // comes back as -q, which is the same rotation.
            var rotation = new Quaternion(0.1f, -0.8f, 0.3f, 0.5f);
            // The squares sum to 0.99, so dividing by its root, about 0.995, makes a unit
            // quaternion.
            var magnitude = Mathf.Sqrt(0.01f + 0.64f + 0.09f + 0.25f);
            rotation = new Quaternion(rotation.x / magnitude, rotation.y / magnitude, rotation.z / magnitude, rotation.w / magnitude);
            var sent = new Q17UpdatePeriscopeRotationCmd { Receiver = 123456789, CmdServerKey = 54321, Rotation = rotation };

            var writer = new NetworkWriter();
            sent.Serialize(writer);
            // Ten bytes in all: 4 + 2 for the two header fields and 4 for the whole compressed
            // rotation.
            Assert.Equal(4u + 2u + 4u, writer.Position);

            var received = new Q17UpdatePeriscopeRotationCmd();
            received.Deserialize(new NetworkReader(writer.ToArray()));

            Assert.Equal(sent.Receiver, received.Receiver);
            Assert.Equal(sent.CmdServerKey, received.CmdServerKey);
            var r = received.Rotation;
            // Each component must come back as the negated input within 0.002, the precision lost
            // to compression.
            Assert.InRange(r.x, -rotation.x - 0.002f, -rotation.x + 0.002f);
            Assert.InRange(r.y, -rotation.y - 0.002f, -rotation.y + 0.002f);
            Assert.InRange(r.z, -rotation.z - 0.002f, -rotation.z + 0.002f);
            Assert.InRange(r.w, -rotation.w - 0.002f, -rotation.w + 0.002f);
        }

        [Fact]
        public void PackedIntegersTakeUnetSizesAtEachBoundary()
        {
            // Pairs of value and byte count; each size change (240 to 241, 2287 to 2288, 67823 to
            // 67824, 16777215 to 16777216) is tried from both sides, and two bytes reach 240 +
            // 2047 = 2287.
            var cases = new (uint value, uint size)[]
            {
                (0, 1), (240, 1), (241, 2), (2287, 2), (2288, 3), (67823, 3),
                (67824, 4), (16777215, 4), (16777216, 5), (uint.MaxValue, 5),
            };
            var writer = new NetworkWriter();
            foreach (var c in cases)
            {
                var before = writer.Position;
                writer.WritePackedUInt32(c.value);
                Assert.Equal(c.size, writer.Position - before);
            }
            // The 64-bit form writes a 32-bit value with the same bytes.
            writer.WritePackedUInt64(70000);

            var reader = new NetworkReader(writer.ToArray());
            foreach (var c in cases)
                Assert.Equal(c.value, reader.ReadPackedUInt32());
            // 70000 lies in the 3-byte range, so the 64-bit write must read back with the 32-bit
            // reader.
            Assert.Equal(70000u, reader.ReadPackedUInt32());
        }

        [Fact]
        public void PackedValueWiderThan32BitsIsRefused()
        {
            var writer = new NetworkWriter();
            // 2^32 does not fit in 32 bits; the reader refuses it with IndexOutOfRangeException,
            // the same type it throws on an overrun.
            writer.WritePackedUInt64((ulong)uint.MaxValue + 1);

            Assert.Throws<IndexOutOfRangeException>(() => new NetworkReader(writer.ToArray()).ReadPackedUInt32());
        }

        [Fact]
        public void NullsReadBackAsEmptyAndOverrunThrows()
        {
            var writer = new NetworkWriter();
            // A null string reads back as empty, and an empty array written full reads back as
            // null, so a round trip does not keep null and empty apart.
            writer.Write((string)null);
            writer.WriteBytesFull(new byte[0]);
            writer.Write("é");

            var reader = new NetworkReader(writer.ToArray());
            Assert.Equal("", reader.ReadString());
            Assert.Null(reader.ReadBytesAndSize());
            Assert.Equal("é", reader.ReadString());
            // All bytes have been read, so one more read throws instead of returning zero.
            Assert.Throws<IndexOutOfRangeException>(() => reader.ReadByte());
        }

        [Fact]
        public void MessageSentOverConnectionReachesItsHandler()
        {
            var (sender, received) = ConnectedPair((short)CustomMsgType.CmdResponse);

            // The loopback delivers during Send, so the message is already in received when Send
            // returns.
            sender.Send((short)CustomMsgType.CmdResponse, new CmdResponse { CmdKey = 77, Result = CmdResult.Fail });

            var msg = Assert.Single(received).ReadMessage<CmdResponse>();
            Assert.Equal(77, msg.CmdKey);
            Assert.Equal(CmdResult.Fail, msg.Result);
        }

        [Fact]
        public void MessageLargerThanPacketArrivesWholeThroughFragments()
        {
            var (sender, received) = ConnectedPair((short)CustomMsgType.NetTransformUpdate);
            // 5000 bytes do not fit in one packet, so the message travels as Fragment messages
            // that the receiver's OnFragment joins; seed 1 keeps the payload the same on every
            // run.
            var payload = new byte[5000];
            new System.Random(1).NextBytes(payload);

            sender.SendByChannel((short)CustomMsgType.NetTransformUpdate, new RawRpcMsg { Receiver = 9, Rpc = payload }, (int)Channel.ReliableSequenced);

            var msg = Assert.Single(received).ReadMessage<RawRpcMsg>();
            Assert.Equal(9u, msg.Receiver);
            Assert.Equal(payload, msg.Rpc);
        }

        // A message may be larger than 64 KB (the host sends a guest the game's save in one): its size is framed whole.
        [Fact]
        public void MessageLargerThan64KilobytesArrivesWhole()
        {
            var (sender, received) = ConnectedPair((short)CustomMsgType.ResponseSaveLoadData);
            // Two 40000-byte parts make over 80000 bytes, more than a 16-bit size can hold
            // (65535).
            var part = new byte[40000];
            new System.Random(2).NextBytes(part);

            Assert.True(sender.SendByChannel((short)CustomMsgType.ResponseSaveLoadData, new TwoParts { First = part, Second = part },
                (int)Channel.ReliableFragmentedSequenced));

            var msg = Assert.Single(received).ReadMessage<TwoParts>();
            Assert.Equal(part, msg.First);
            Assert.Equal(part, msg.Second);
        }

        /// <summary>
        /// WriteBytesFull writes each array with its size and ReadBytesAndSize reads it back, so
        /// the two arrays can follow each other and be read in order.
        /// </summary>
        class TwoParts : MessageBase
        {
            public byte[] First, Second;

            public override void Serialize(NetworkWriter writer)
            {
                writer.WriteBytesFull(First);
                writer.WriteBytesFull(Second);
            }

            public override void Deserialize(NetworkReader reader)
            {
                First = reader.ReadBytesAndSize();
                Second = reader.ReadBytesAndSize();
            }
        }

        /// <summary>
        /// Two connections whose packets go straight to each other; the second one's handler for
        /// msgType records what arrives.
        /// </summary>
        static (NetworkConnection sender, List<NetworkMessage> received) ConnectedPair(short msgType)
        {
            var received = new List<NetworkMessage>();
            var handlers = new NetworkMessageHandlers();
            // Fragment messages go to NetworkConnection.OnFragment, which gives the receiver the
            // whole message; both fragment tests rely on this registration.
            handlers.RegisterHandlerSafe(UnityEngine.Networking.MsgType.Fragment, NetworkConnection.OnFragment);
            handlers.RegisterHandler(msgType, received.Add);

            var receiver = new LoopbackConnection(handlers, null);
            var sender = new LoopbackConnection(new NetworkMessageHandlers(), receiver);
            return (sender, received);
        }

        class LoopbackConnection : NetworkConnection
        {
            readonly LoopbackConnection m_Peer;

            public LoopbackConnection(NetworkMessageHandlers handlers, LoopbackConnection peer)
            {
                m_Peer = peer;
                // Channels get ids in the order they are added (0, 1 and 2 for these three), and
                // the tests pass (int)Channel values as those ids.
                var config = new UnityEngine.Networking.ConnectionConfig();
                config.AddChannel(UnityEngine.Networking.QosType.ReliableSequenced);
                config.AddChannel(UnityEngine.Networking.QosType.ReliableFragmentedSequenced);
                config.AddChannel(UnityEngine.Networking.QosType.Unreliable);
                Initialize("loopback", 0, 1, new UnityEngine.Networking.HostTopology(config, 1));
                SetHandlers(handlers);
                // Each packet goes out at once instead of waiting for FlushChannels.
                foreach (var channel in m_Channels)
                    channel.maxDelay = 0f;
            }

            public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
            {
                error = 0;
                // Only the first numBytes of the buffer belong to this packet, so exactly those
                // are copied before the peer reads them.
                var packet = new byte[numBytes];
                Buffer.BlockCopy(bytes, 0, packet, 0, numBytes);
                m_Peer.TransportReceive(packet, numBytes, channelId);
                return true;
            }
        }
    }
}
