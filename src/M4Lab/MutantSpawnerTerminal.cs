/*
 * Spawns a wave of mutants near this object and keeps its progress in serialized data.
 * MutantSpawnerData stores how many mutants have spawned and when the current interval began.
 * MutantSpawner moves through BeforeSpawning, Spawning and AfterSpawning. In Spawning, the
 * authoritative copy spawns one random mutant per elapsed m_SpawnTreshold until it reaches a
 * target chosen once from the number of connected players, then switches to AfterSpawning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;


namespace M4Lab
{
    public class MutantSpawnerData : NewTerminalData
    {
        public override NetObjects.NetDataType DataType
        {
            get { return NetObjects.NetDataType.M4MutantSpawnerData; }
        }
        public int MutantsSpawnedCount;
        public float SpawnTime;

        /// <summary>
        /// Base fields come first, then the count and the time; Deserialize reads them back in the
        /// same order, so any new field must be added at the same position in both.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(MutantsSpawnedCount);
            writer.Write(SpawnTime);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);
            MutantsSpawnedCount = reader.ReadInt32();
            SpawnTime = reader.ReadSingle();
        }
    }
    public class MutantSpawner : NewTerminal<MutantSpawnerData>
    {
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var beforeSpawningState = new BeforeSpawning(this);
                var spawningState = new Spawning(this);
                var afterSpawningState = new AfterSpawning(this);

                var result = new Dictionary<string, INewTerminalState>
                {
                    { beforeSpawningState.Id,         beforeSpawningState },
                    { spawningState.Id,               spawningState       },
                    { afterSpawningState.Id,          afterSpawningState  },
                };

                return result;
            }
        }

        /// <summary>
        /// Name ids passed to the object creator; the array must hold at least one entry, since
        /// SpawnZombie indexes it.
        /// </summary>
        [SerializeField]
        private string[] mutants;

        /// <summary>
        /// Despite the suffixes, selection uses only lower bounds: 5 or more players take
        /// m_MutantsCount5_8, 3 or 4 take m_MutantsCount3_4, and fewer, including 0, take
        /// m_MutantsCount1_2.
        /// </summary>
        [SerializeField] private int m_MutantsCount1_2 = 12;
        [SerializeField] private int m_MutantsCount3_4 = 12;
        [SerializeField] private int m_MutantsCount5_8 = 12;
        [SerializeField] private float m_SpawnTreshold = 2f;

        /// <summary>
        /// -1 means not yet computed; the first read of MutantsCount fixes the value for this
        /// object, so players joining later do not change the wave size.
        /// </summary>
        private int m_MutantsCount = -1;

        private int MutantsCount
        {
            get
            {
                if (m_MutantsCount == -1)
                {
                    // Counts only entries with a valid ClientId; for example, 4 such players give
                    // m_MutantsCount3_4.
                    int playersCount = Locator.ObjectCreator.DirectorReplica.PlayerInfos
                        .Where(i => i.ClientId.IsValid())
                        .Count();

                    if (playersCount >= 5)
                        m_MutantsCount = m_MutantsCount5_8;
                    else if (playersCount >= 3)
                        m_MutantsCount = m_MutantsCount3_4;
                    else
                        m_MutantsCount = m_MutantsCount1_2;
                }

                return m_MutantsCount;
            }
        }

        public INewTerminalState BeforeSpawningState { get { return GetStateById("BeforeSpawning"); } }
        public INewTerminalState SpawningState { get { return GetStateById("Spawning"); } }
        public INewTerminalState AfterSpawningState { get { return GetStateById("AfterSpawning"); } }



        private void SpawnZombie()
        {
            int index = UnityEngine.Random.Range(0, mutants.Length);
            string mutantNameId = mutants[index];

            // Random.Range with float bounds is inclusive, so each mutant lands within 3 units of
            // this object on x and z, at the same height.
            Vector3 offset = new Vector3(UnityEngine.Random.Range(-3f, 3f), 0, UnityEngine.Random.Range(-3f, 3f));

            Locator.ObjectCreator.RequestCreateWithPosition(mutantNameId, gameObject.transform.position + offset, Quaternion.identity, x =>
            {
            });
        }

        private class BeforeSpawning : NewTerminalState<MutantSpawner>
		{
            public BeforeSpawning(MutantSpawner terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "BeforeSpawning";
                }
			}
		}

        private class Spawning : NewTerminalState<MutantSpawner>
		{
            public Spawning(MutantSpawner terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "Spawning";
                }
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Data.SpawnTime = Terminal.StartTimeout();
                SetDirty();
            }

            public override void OnUpdate()
            {
                base.OnUpdate();

                // Only the authoritative copy spawns and counts; other copies return after the
                // base update.
                if (!HasAuthority)
                    return;

                if (Data.MutantsSpawnedCount < Terminal.MutantsCount)
                {
                    // After each elapsed interval the start time is reset, so spawns stay one
                    // interval apart: with the defaults, 12 mutants at a threshold of 2 take about
                    // 12 intervals.
                    if (Terminal.AuthCheckTimeout(ref Data.SpawnTime, Terminal.m_SpawnTreshold))
                    {
                        Data.SpawnTime = Terminal.StartTimeout();
                        Terminal.SpawnZombie();
                        Data.MutantsSpawnedCount++;
                        SetDirty();
                    }
                }
                else
                {
                    // The switch happens on the first update after the last spawn, once the count
                    // equals the target.
                    Terminal.AuthSetState(Terminal.AfterSpawningState);
                }
            }
        }

		private class AfterSpawning : NewTerminalState<MutantSpawner>
		{
            public AfterSpawning(MutantSpawner terminal) : base(terminal)
            {
            }

            public override string Id
			{
				get {
					return "AfterSpawning";
                }
			}
		}
    }
}
