/*
 * Drives a crystal that normally sits in SimpleCrystal and may turn into DarkCrystal at night,
 * spawning phantoms until the night ends. With authority, each state polls about once a second.
 * The simple state rolls a 10 in 100 chance once per night, and the dark state reverts as soon as
 * the phase is no longer Night. Entering the dark state spawns phantoms and stores their ids in
 * the terminal data; leaving it kills them and clears that list. Every frame, the current state
 * eases the emission colour and the light toward its own targets, while UpdateVisualState sets the
 * colour at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
    [RequireComponent(typeof(Sound))]
    [RequireComponent(typeof(ComplexMaterialColorChanger))]
    public class CrystalResourceTerminal : NewTerminal<CrystalResourceTerminalData>
    {
        private const float UPDATE_PERIOD = 1f;

        private const int TURNING_CHANCE = 10;

        private const float COLOR_CHANGE_SPEED = 0.5f;

        private const string PHANTOM_ID = "Phantom";

        [SerializeField]
        private List<ParticleSystem> m_StateChangeParticles;

        [SerializeField]
        private Light m_StateChangeLight;

        [SerializeField]
        [ColorUsage(false, true)]
        private Color m_SimpleEmissionColor;

        [SerializeField]
        [ColorUsage(false, true)]
        private Color m_DarkEmissionColor;

        [SerializeField]
        private string m_TurningSoundId;

        [SerializeField]
        private string m_DarkCrystalHumSoundId;

        [SerializeField]
        private List<Transform> m_PhantomsSpawnPositions;

        /// <summary>
        /// One generator is shared by every crystal terminal and is created on first use through
        /// DarkCrystalRandom.
        /// </summary>
        private static System.Random m_DarkCrystalRandom;

        private ComplexMaterialColorChanger m_ColorChanger;

        private CrystalResource m_Resource;

        /// <summary>
        /// Target light intensity while dark. The simple state eases the light back to 0.
        /// </summary>
        private float m_LightIntensityMax = 1.1f;

        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                INewTerminalState simpleCrystal = new CrystalResourceTerminal.SimpleCrystal(this);
                INewTerminalState darkCrystal = new CrystalResourceTerminal.DarkCrystal(this);
                return new Dictionary<string, INewTerminalState>
                {
                    {
                        simpleCrystal.Id,
                        simpleCrystal
                    },
                    {
                        darkCrystal.Id,
                        darkCrystal
                    }
                };
            }
        }

        private INewTerminalState SimpleCrystalState
        {
            get
            {
                return this.GetStateById("SimpleCrystal");
            }
        }

        private INewTerminalState DarkCrystalState
        {
            get
            {
                return this.GetStateById("DarkCrystal");
            }
        }

        private static System.Random DarkCrystalRandom
        {
            get
            {
                System.Random result;
                if ((result = CrystalResourceTerminal.m_DarkCrystalRandom) == null)
                {
                    result = (CrystalResourceTerminal.m_DarkCrystalRandom = new System.Random());
                }
                return result;
            }
        }

        private ComplexMaterialColorChanger ColorChanger
        {
            get
            {
                // Cached after the first lookup. The ?? operator tests for a real null reference
                // rather than Unity's destroyed-object check, so a cached component is kept as is.
                return this.m_ColorChanger = this.m_ColorChanger ?? base.GetComponent<ComplexMaterialColorChanger>();
            }
        }

        private CrystalResource Resource
        {
            get
            {
                // Searches this object and its parents for the owning CrystalResource. Its Dead
                // flag blocks turning dark.
                return this.m_Resource = this.m_Resource ?? base.GetComponentInParent<CrystalResource>();
            }
        }

        /// <summary>
        /// Any state other than SimpleCrystal reports Dark. With only two registered states, that
        /// means DarkCrystal.
        /// </summary>
        public CrystalResourceState GetCrystalState()
        {
            if (this.State.IsEqual(this.SimpleCrystalState))
            {
                return CrystalResourceState.Simple;
            }
            return CrystalResourceState.Dark;
        }

        public class SimpleCrystal : NewTerminalState<CrystalResourceTerminal>
        {
            public override string Id
            {
                get
                {
                    return "SimpleCrystal";
                }
            }

            public SimpleCrystal(CrystalResourceTerminal terminal) : base(terminal)
            {
            }

            public override void OnUpdate()
            {
                base.OnUpdate();
                // Throttled to at most one check per second of game time. m_LastCheckTime starts
                // at 0, so the first check runs once Time.time passes 1.
                if (this.HasAuthority && Time.time - this.m_LastCheckTime > 1f)
                {
                    this.m_LastCheckTime = Time.time;
                    // LastCheckedNight gives one roll per DayCount value during Night. With
                    // DayCount 5, the first check records 5 and rolls. Later checks that night see
                    // 5 and skip until DayCount changes.
                    if (Locator.ObjectCreator.DayNightControl.CurrentPhase == DayPhase.Night && this.Data.LastCheckedNight != Locator.ObjectCreator.DayNightControl.DayCount)
                    {
                        this.Data.LastCheckedNight = Locator.ObjectCreator.DayNightControl.DayCount;
                        // The night is recorded and marked dirty before rolling, so it stays
                        // counted even when the roll switches state.
                        base.SetDirty("Last checked night updated");
                        this.AuthTryTurnToDark();
                    }
                }
                // This runs on every instance each frame, with or without authority. The colour
                // moves deltaTime * 0.5 of the remaining gap toward the simple colour; at 60
                // frames per second that is about 0.008 of the gap per frame.
                if (this.Terminal.ColorChanger.MaterialEmissionColor != this.Terminal.m_SimpleEmissionColor)
                {
                    this.Terminal.ColorChanger.MaterialEmissionColor = Color.Lerp(this.Terminal.ColorChanger.MaterialEmissionColor, this.Terminal.m_SimpleEmissionColor, Time.deltaTime * 0.5f);
                }
                // The light fades toward 0 the same way, undoing the brightening done while dark.
                if (this.Terminal.m_StateChangeLight.intensity != 0f)
                {
                    this.Terminal.m_StateChangeLight.intensity = Mathf.Lerp(this.Terminal.m_StateChangeLight.intensity, 0f, Time.deltaTime * 0.5f);
                }
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // Stops the Sound component on entry, the counterpart to the sounds the dark state
                // starts.
                this.Terminal.Sound.CmdStop();
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                // Particles play on each entry into this state. UpdateVisualState only sets the
                // colour.
                if (this.Terminal.m_StateChangeParticles.Count > 0)
                {
                    using (List<ParticleSystem>.Enumerator enumerator = this.Terminal.m_StateChangeParticles.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ParticleSystem particleSystem = enumerator.Current;
                            particleSystem.Play();
                        }
                    }
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                // Sets the final colour at once, without the gradual easing done in OnUpdate.
                this.Terminal.ColorChanger.MaterialEmissionColor = this.Terminal.m_SimpleEmissionColor;
            }

            private void AuthTryTurnToDark()
            {
                if (!this.HasAuthority)
                {
                    return;
                }
                // A dead resource never turns dark, however the roll would go.
                if (this.Terminal.Resource.Dead)
                {
                    return;
                }
                // Next(100) returns 0 to 99, so only 0 to 9 pass: a 10 in 100 chance per night.
                if (CrystalResourceTerminal.DarkCrystalRandom.Next(100) < 10)
                {
                    this.Terminal.AuthSetState(this.Terminal.DarkCrystalState);
                }
            }

            private float m_LastCheckTime;
        }

        public class DarkCrystal : NewTerminalState<CrystalResourceTerminal>
        {
            public override string Id
            {
                get
                {
                    return "DarkCrystal";
                }
            }

            public DarkCrystal(CrystalResourceTerminal terminal) : base(terminal)
            {
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                this.Terminal.Sound.CmdPlay(this.Terminal.m_TurningSoundId, 25f, true, false);
                this.Terminal.Sound.CmdPlay(this.Terminal.m_DarkCrystalHumSoundId, 40f, false, true);
                // One phantom is requested per configured spawn point. An empty list spawns none.
                using (List<Transform>.Enumerator enumerator = this.Terminal.m_PhantomsSpawnPositions.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        // Declared inside the loop, so each creation callback captures its own
                        // spawn point rather than the last one.
                        Transform spawnPosition = enumerator.Current;
                        // The phantom is requested in the tile that contains the spawn point, with
                        // that position and no rotation as its initial transform. The remaining
                        // setup runs in the callback, which receives the new object's identity.
                        Locator.ObjectCreator.RequestCreateWithData("Phantom", TileTemplate.GetIndex(spawnPosition.position).ToCode(), NetData.SerializeObject(new List<NetData>
                        {
                            new NetTransformData
                            {
                                Position = spawnPosition.position,
                                Rotation = Quaternion.identity
                            }
                        }), delegate (NetIdentity identity)
                        {
                            // Recording the UID in the terminal data is what lets AuthExitState
                            // kill this phantom later.
                            this.Data.Phantoms.Add(identity.UID);
                            base.SetDirty("Phantom added in crysResTerminal");
                            // Points the new creature at its own spawn position.
                            identity.SendCommand<Transport.CreatureSetDestinationPointCmd>(new Transport.CreatureSetDestinationPointCmd
                            {
                                DestinationPoint = spawnPosition.position
                            });
                            // A death timer is started only when the spawned object has a
                            // CreatureDelayedDeath component. Other phantoms get no timer.
                            CreatureDelayedDeath component = identity.GetComponent<CreatureDelayedDeath>();
                            if (component == null)
                            {
                                return;
                            }
                            component.AuthStartDeathTimer(250f);
                        }, true);
                    }
                }
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                if (this.Terminal.m_StateChangeParticles.Count > 0)
                {
                    using (List<ParticleSystem>.Enumerator enumerator = this.Terminal.m_StateChangeParticles.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ParticleSystem particleSystem = enumerator.Current;
                            particleSystem.Play();
                        }
                    }
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                this.Terminal.ColorChanger.MaterialEmissionColor = this.Terminal.m_DarkEmissionColor;
            }

            public override void OnUpdate()
            {
                base.OnUpdate();
                // Polled once per second, like the simple state. Any phase other than Night sends
                // the crystal back to SimpleCrystal.
                if (this.HasAuthority && Time.time - this.m_LastCheckTime > 1f)
                {
                    this.m_LastCheckTime = Time.time;
                    if (Locator.ObjectCreator.DayNightControl.CurrentPhase != DayPhase.Night)
                    {
                        this.Terminal.AuthSetState(this.Terminal.SimpleCrystalState);
                    }
                }
                // Eases toward the dark colour and toward m_LightIntensityMax, mirroring how the
                // simple state eases toward its own targets.
                if (this.Terminal.ColorChanger.MaterialEmissionColor != this.Terminal.m_DarkEmissionColor)
                {
                    this.Terminal.ColorChanger.MaterialEmissionColor = Color.Lerp(this.Terminal.ColorChanger.MaterialEmissionColor, this.Terminal.m_DarkEmissionColor, Time.deltaTime * 0.5f);
                }
                if (this.Terminal.m_StateChangeLight.intensity != this.Terminal.m_LightIntensityMax)
                {
                    this.Terminal.m_StateChangeLight.intensity = Mathf.Lerp(this.Terminal.m_StateChangeLight.intensity, this.Terminal.m_LightIntensityMax, Time.deltaTime * 0.5f);
                }
            }

            public override void AuthExitState()
            {
                base.AuthExitState();
                // Sends a die command for each recorded phantom. The list is then emptied and
                // marked dirty, so those ids are not targeted again on a later dark night.
                using (List<KeyValueStorage.UID>.Enumerator enumerator = this.Data.Phantoms.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValueStorage.UID uid = enumerator.Current;
                        this.Terminal.SendCommand<Transport.ObjModelDieCmd>(new Transport.ObjModelDieCmd
                        {
                            Receiver = (uint)uid
                        });
                    }
                }
                this.Data.Phantoms.Clear();
                base.SetDirty("Phantom list cleared");
            }

            private float m_LastCheckTime;
        }
    }
}
