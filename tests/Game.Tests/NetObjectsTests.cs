/*
 * Tests the network-object layer on bare GameObjects, with no running game. One test carries two
 * behaviours' data through a key-value stored object and back out, both as plain NetData and into
 * fresh behaviours. Another drops a second behaviour of the same serialize order. The last runs a
 * simple transaction while a granted one is held.
 */
using System.Collections.Generic;
using System.Linq;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetObjectsTests
    {
        [Fact]
        public void BehaviourDataGoesThroughTheStoredObjectAndBack()
        {
            var owner = new GameObject("owner");
            owner.AddComponent<NetIdentity>();
            var counter = owner.AddComponent<HubDayCounter>();
            var broadcaster = owner.AddComponent<Broadcaster>();
            counter.Data.Active = true;
            counter.Data.DayCount = 4;
            counter.Data.IsHubVisited.Add(12u);
            broadcaster.Data.CommandHandlers[(short)CustomMsgType.DarkMatterAlertCmd] = new List<UID> { 5u, 9u };
            // Once serialized and uploaded, the counter's dirty flag is clear and the stored
            // object's is set, as the asserts below check.
            counter.SetDirty("test");

            // The authority's upload, as NetIdentity makes it, into its object of the store.
            var settings = new DebugSettings();
            var stored = new KVObjectSlave(77u, 0, NetData.SerializeEmptyObject(), true, true, null, null, "obj", FormatVersion.v0_12_10, settings);
            // The list order, broadcaster then counter, is the order the NetData list read below
            // repeats.
            stored.UpChange(NetBehaviour.SerializeObject(new List<NetBehaviour> { broadcaster, counter }), FormatVersion.v0_12_10);
            Assert.False(counter.Dirty);
            Assert.True(stored.Dirty);

            // The server and the save files read the same form into plain NetData.
            var serverCounter = new HubDayCounterData();
            var serverBroadcaster = new BroadcasterData();
            NetData.DeserializeObject(new List<NetData> { serverBroadcaster, serverCounter }, stored.Data, stored.FormatVersion, true);
            Assert.Equal(4, serverCounter.DayCount);
            Assert.Equal(new uint[] { 5, 9 }, serverBroadcaster.CommandHandlers[(short)CustomMsgType.DarkMatterAlertCmd].Select(u => (uint)u));

            // Another copy of the object reads each part into its behaviour, as NetIdentity does.
            var copy = new GameObject("copy");
            // These components are added in the reverse of the upload's order, so the loop below
            // matches parts to behaviours by type, not by position.
            var copyBroadcaster = copy.AddComponent<Broadcaster>();
            var copyCounter = copy.AddComponent<HubDayCounter>();
            var reader = new NetworkReader(stored.Data);
            foreach (var type in NetData.DeserializeTypesHeader(reader))
            {
                // Reads and drops the UInt16 ahead of each part, so the behaviour's Deserialize
                // starts at its own data.
                reader.ReadUInt16();
                // Any type other than the counter's goes to the broadcaster, since this header
                // holds just those two.
                NetBehaviour behaviour = type == copyCounter.DataType ? copyCounter : copyBroadcaster;
                behaviour.Deserialize(reader, stored.FormatVersion);
            }
            Assert.True(copyCounter.Data.Active);
            Assert.Equal(4, copyCounter.Data.DayCount);
            Assert.Equal(new uint[] { 12 }, copyCounter.Data.IsHubVisited.Select(u => (uint)u));
            Assert.Equal(new uint[] { 5, 9 }, copyBroadcaster.Data.CommandHandlers[(short)CustomMsgType.DarkMatterAlertCmd].Select(u => (uint)u));
        }

        [Fact]
        public void DuplicateSerializeOrdersAreFoundAndTheLaterOnesRemoved()
        {
            var go = new GameObject("duplicates");
            var first = go.AddComponent<Broadcaster>();
            var counter = go.AddComponent<HubDayCounter>();
            var second = go.AddComponent<Broadcaster>();
            var behaviours = new List<NetBehaviour> { first, counter, second };

            Assert.True(NetBehaviour.HasOrderDuplicates(behaviours));
            // Removes the later duplicate from the list in place, keeps the first and the counter,
            // and returns a report that names the removed type.
            var report = NetBehaviour.RemoveOrderDuplicates(behaviours);

            Assert.Equal(new NetBehaviour[] { first, counter }, behaviours);
            Assert.Contains("Broadcaster", report);
            Assert.False(NetBehaviour.HasOrderDuplicates(behaviours));
        }

        // A simple transaction asked for while another holder has the granted one runs and finishes without releasing it.
        [Fact]
        public void ASimpleTransactionInsideAGrantedOneLeavesItHeld()
        {
            var identity = new GameObject("held").AddComponent<NetIdentity>();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Builds the private nested ActiveTransactionState by reflection, with the identity, 5
            // and 1 as its constructor arguments, and stores it as m_TransactionState so the
            // identity looks held.
            var active = System.Activator.CreateInstance(typeof(NetIdentity).GetNestedType("ActiveTransactionState", flags),
                identity, (ushort)5, 1);
            var state = typeof(NetIdentity).GetField("m_TransactionState", flags);
            state.SetValue(identity, active);

            bool ran = false;
            identity.TryTransactionWithSelfSimple(() => ran = true);

            Assert.True(ran);
            // The same reference shows the simple transaction neither replaced nor cleared the
            // held state.
            Assert.Same(active, state.GetValue(identity));
        }
    }
}
