/*
 * Crystal resource that, on top of the base resource behaviour, can drop shard items when hit and
 * when destroyed. It reports a dark or normal crystal type depending on the state held by a child
 * crystal terminal. Each hit and the death run the same roll over the configured shard list,
 * throwing one item and playing a sound for each success; death uses a fixed damage of 20 and then
 * disables the collider. Health changes are mapped to a visual state and forwarded to a child
 * visual terminal before the base handler runs.
 */
using System;
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using Random = System.Random;

namespace NetObjects
{
    public class CrystalResource : BaseResource<CrystalResourceData>
    {
        private const int SHARDS_CHANCE_SIMPLE = 4;
        private const int SHARDS_CHANCE_DARK = 12;
        
        [SerializeField] private string m_ShardDropSoundId;

        /// <summary>
        /// One configurable shard entry: the item id and its drop chance per point of damage, with
        /// separate values for normal and dark crystals.
        /// </summary>
        [Serializable]
        public class ShardDrop
        {
            public string id;
            public int chance;
            public int chanceDark;

            private Random m_Random;

            private Random Random { get { return m_Random ?? (m_Random = new Random()); } }

            /// <summary>
            /// Succeeds when the chosen chance times damage exceeds a uniform integer in 0..99.
            /// Chance 3 at damage 10 gives 30, so the shard drops with probability 30%; any product
            /// of 100 or more always drops, and zero or less never does.
            /// </summary>
            public bool RollDrop(CrystalResourceState state, float dmg)
            {
                return (state == CrystalResourceState.Simple ? chance : chanceDark) * dmg > Random.Next(100);
            }
        }
        
        [SerializeField] private CrystalResourceTerminal m_CrystalTerminal;
        [SerializeField] private ResourceVisualTerminal m_VisualTerminal;

        [SerializeField] private List<ShardDrop> m_ShardsIds;

        /// <summary>
        /// Both terminals fall back to a search in child objects when the serialized field is
        /// empty, and the result is kept for later calls.
        /// </summary>
        private CrystalResourceTerminal CrystalTerminal { get { return m_CrystalTerminal ?? (m_CrystalTerminal = GetComponentInChildren<CrystalResourceTerminal>()); } }
        private ResourceVisualTerminal VisualTerminal { get { return m_VisualTerminal ?? (m_VisualTerminal = GetComponentInChildren<ResourceVisualTerminal>()); } }

        private Random m_Random;

        private Random Random { get { return m_Random ?? (m_Random = new Random()); } }

        /// <summary>
        /// Read from the terminal on each access, so the drop chances and the resource type follow
        /// the crystal's current state.
        /// </summary>
        private CrystalResourceState CrystalState { get { return CrystalTerminal.GetCrystalState(); } }
        
        protected override string NothingExtractedMind { get { return "CrystalNothingExtractedMind"; } }
        protected override ResourceType ResourceType { get { return CrystalState == CrystalResourceState.Dark ? global::ResourceType.DarkCrystal : global::ResourceType.Crystal; } }
        
        protected override void ReceiveGetHitCmd(Transport.ObjModelGetHitCmd cmd)
        {
            base.ReceiveGetHitCmd(cmd);
            // Each shard is rolled independently, so one hit can drop several different shards.
            if (m_ShardsIds.Count > 0)
            {
                foreach (ShardDrop shardId in m_ShardsIds)
                {
                    if (shardId.RollDrop(CrystalState, cmd.Damage))
                    {
                        AuthThrowItem(new Item(shardId.id, 1));
                        Sound.CmdPlay(m_ShardDropSoundId, 10);
                    }
                }
            }
        }
        
        /// <summary>
        /// The visual terminal is updated before the base handler runs.
        /// </summary>
        protected override void HealtChanged(Stat health) {
            VisualTerminal.CmdUpdateResourceState(VisualStateFromHealth(healthPercent));
            
            base.HealtChanged(health);
        }

        protected override void AuthDie()
        {
            base.AuthDie();
            if (m_ShardsIds.Count > 0)
            {
                foreach (ShardDrop shardId in m_ShardsIds)
                {
                    // Death uses a fixed damage of 20, so any shard with a chance of 5 or more
                    // always drops here.
                    if (shardId.RollDrop(CrystalState, 20))
                    {
                        AuthThrowItem(new Item(shardId.id, 1));
                        Sound.CmdPlay(m_ShardDropSoundId, 10);
                    }
                }
            }

            // Done last, after the base death handling and the shard drops; from then on this
            // object's collider takes no part in collisions.
            GetComponent<Collider>().enabled = false;
        }
        
        private ResourceVisualStateType VisualStateFromHealth(float normalizedHealth)
        {
            // Zero or below is Broken, above zero and below 0.5 is Damaged, and 0.5 and up is
            // Unbroken; for example 0.3 gives Damaged, and exactly 0.5 gives Unbroken.
            if (normalizedHealth <= 0) {
                return ResourceVisualStateType.Broken;
            }
            else if (normalizedHealth > 0 && normalizedHealth < 0.5f) {
                return ResourceVisualStateType.Damaged;
            }
            else {
                return ResourceVisualStateType.Unbroken;
            }
        }
    }
}
