/*
 * Synchronizes a GameObject's position and rotation between peers over two paths. The authority
 * peer copies its transform into the replicated Data on serialization. At most once per send
 * interval, and only when the object moved or turned enough, it also sends a small unreliable RPC
 * with a 16-bit header and the changed fields. Receivers glide toward each RPC target in
 * FixedUpdate at a speed chosen so the gap closes in one interpolation period, snapping when the
 * gap is large. Sends and receives are reported through the DataUpdated event.
 */
using System;
using System.Collections.Generic;
using KeyValueStorage;
using UnityEngine;
using UnityEngine.Networking;
using Transport;
using System.Linq.Expressions;
using NewNetMsg;

namespace NetObjects
{
    /// <summary>
    /// Roles follow HasAuthority: the authority reads its own transform, while every other peer
    /// only writes to it from received packets.
    /// </summary>
    [DisallowMultipleComponent]
    public class NetTransformBehaviour : NetBehaviour<NetTransformData>
    {
        // Unreliable packet format (16 bit)
        // SSSS SSSS SSSS SSSS
        // [.............][S] - sequence number (13 BITS!!!)
        // [..P][R][E]        - bits
        // P - position bit
        // R - rotation bit
        // E - extrapolation bit

        private const float INTERPOLATION_FACTOR = 0.65f;  // how long should one packet get applied
        /// <summary>
        /// Seconds for the receiver's speed to blend from its previous value to the one a new
        /// packet implies; with a 0.02 s fixed step, m_SpeedTime goes 0.67 then 1.33, clamped to 1,
        /// so the blend takes two steps.
        /// </summary>
        private const float SPEED_CHANGE_PERIOD = 0.03f;
        private const float SNAP_THRESHOLD = 5f;            // teleport instead of interpolation

        /// <summary>
        /// Only compared with zero: zero makes every received position snap instead of glide.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float m_InterpolateMovement = 1.0f;

        /// <summary>
        /// Scales the per-step slerp factor together with 10, so 1.0 with a 0.02 s step turns 20%
        /// of the remaining angle each fixed step; zero snaps rotation.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float m_InterpolateRotation = 1.0f;

        /// <summary>
        /// Minimum seconds between unreliable sends; receivers also derive their glide period from
        /// their own copy of this value.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float m_UnreliableSendInterval = 0.1f;

        [Header("Debug")]
        [Space(10f)]
        [SerializeField]
        private bool m_LogJitter = false;

        [SerializeField]
        private bool m_RecordPackets = false;

        [SerializeField]
        private bool m_LogExtrapolation = false;

        [SerializeField]
        private bool m_LogOutOfOrder = false;

        /// <summary>
        /// float.MinValue makes the first interval check pass at once, since the current time minus
        /// it is far above any interval.
        /// </summary>
        float m_LastSendTime = float.MinValue;

        struct DebugSnapshot
        {
            public Vector3 Position;
            public float Time;
        }
        /// <summary>
        /// Keeps at most the 30 most recent received targets when m_RecordPackets is set, dropping
        /// the oldest first.
        /// </summary>
        List<DebugSnapshot> m_DebugSnapshots;

        private void DebugAddSnapshot(Vector3 position)
        {
            if(m_DebugSnapshots == null)
            {
                m_DebugSnapshots = new List<DebugSnapshot>();
            }

            m_DebugSnapshots.Add(new DebugSnapshot()
            {
                Position = position,
                Time = Time.realtimeSinceStartup,
            });

            if(m_DebugSnapshots.Count > 30)
            {
                m_DebugSnapshots.RemoveAt(0);
            }
        }

        public Vector3 Position => Data.Position;
        /// <summary>
        /// With the defaults, 0.1 / 0.65 gives about 0.154 s, longer than the send interval, so a
        /// glide is usually still running when the next packet arrives.
        /// </summary>
        private float InterpolationPeriod => m_UnreliableSendInterval / INTERPOLATION_FACTOR;
        /// <summary>
        /// Looked up once with GetComponent and cached; stays null on objects without a Rigidbody,
        /// and callers check for that.
        /// </summary>
        public Rigidbody Rigidbody
        {
            get
            {
                if(m_Rigidbody == null)
                {
                    m_Rigidbody = GetComponent<Rigidbody>();
                }

                return m_Rigidbody;
            }
        }

        public CharacterController CharacterController
        {
            get
            {
                if(m_CharacterController == null)
                {
                    return m_CharacterController = GetComponent<CharacterController>();
                }

                return m_CharacterController;
            }
        }

        private Rigidbody m_Rigidbody;

        private Vector3 m_TargetSyncPosition;

        private float m_LastPackageReceived;

        private Quaternion m_TargetSyncRotation;
        private CharacterController m_CharacterController;
        private Vector3 m_SendPosition;
        private Quaternion m_SendRotation;
        private bool m_Interpolating;

        /// <summary>
        /// Extrapoltion is enabled when there is no enough information (slightly) use velocity to move in that direction
        /// </summary>
        private bool m_Extrapolate = false;
        private float m_LastReceive;

        private float m_InterpolationTime;

        /// <summary>
        /// Receiver speed ramps from m_StartSpeed to m_TargetSpeed as m_SpeedTime goes from 0 to 1.
        /// </summary>
        private float m_StartSpeed;
        private float m_TargetSpeed;
        private float m_SpeedTime;

        /// <summary>
        /// Unit direction from the position at packet arrival toward the target, or zero when
        /// already there.
        /// </summary>
        private Vector3 m_MoveDir;


        public event Action<NetTransformUpdate> DataUpdated;

        private float CurrentTime => Time.realtimeSinceStartup;

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            Identity.RegisterRawRPCHanlder((short)CustomMsgType.NetTransformUpdate, NetTransformUpdateHandler);
            // Set-transform commands go through AuthForceUpdateTransform, which does nothing
            // unless this peer has authority.
            Identity.RegisterCommandHandler<SetTransformCmd>(cmd =>
            {
                AuthForceUpdateTransform(cmd.Position, cmd.Rotation);
            });

            if(EnableSync)
            {
                // Set initial transform params
                m_SendPosition = transform.position = m_TargetSyncPosition = Data.Position;
                m_SendRotation = transform.rotation = m_TargetSyncRotation = Data.Rotation;
            }
        }

        public override void OnAuthority(bool hasAuthority)
        {
            base.OnAuthority(hasAuthority);

            if(hasAuthority)
            {
                // On gaining authority the current transform becomes the source: Data, the last
                // sent values and the targets all take it, so ShouldSendUpdate sees no change
                // until the object moves.
                m_SendPosition = 
                m_TargetSyncPosition =
                Data.Position = this.transform.position;

                m_SendRotation = 
                m_TargetSyncRotation =
                Data.Rotation = this.transform.rotation;

                AuthUpdateTileCode();
            }
            else
            {
                // Losing authority stops any glide; the next received packet starts a new one.
                m_Interpolating = false;
            }

            if(EnableSync)
            {
                if(Rigidbody != null)
                {
                    // Keep non-interpolated kinematics while waiting for package
                    Rigidbody.isKinematic = hasAuthority ? Data.Kinematic : true;

                    if(hasAuthority && !Rigidbody.isKinematic)
                    {
                        // Ignore velocity for kinematic "client-side authority"
                        if(Data.Velocity != Vector3.zero)
                        {
                            // Only a nonzero replicated velocity is applied, and only then is
                            // continuous collision detection switched on.
                            Rigidbody.velocity = Data.Velocity;
                            Rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
                        }
                    }
                }
            }
        }

        public override void CreateInitialData()
        {
            base.CreateInitialData();

            // PreSerialize fills Data from the current transform before the tile code is derived
            // from that position.
            PreSerialize();

            AuthUpdateTileCode();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if(HasAuthority)
            {
                m_TargetSyncPosition = transform.position;
                m_TargetSyncRotation = transform.rotation;

                // The tile code is recomputed every frame from the position and pushed only when
                // it changes.
                var newTileCode = TileTemplate.GetIndex(transform.position).ToCode();
                if(Identity.TileCode != newTileCode)
                {
                    AuthUpdateTileCode();
                }

                if(EnableSync)
                {
                    var result = ShouldSendUpdate();

                    if(result.SendUpdate)
                    {
                        AuthUpdateTransform("OnUpdate", result.SendPosition, result.SendRotation);
                    }
                }
            }
        }

        /// <summary>
        /// Receivers move in fixed steps because the glide is measured in Time.fixedDeltaTime.
        /// </summary>
        void FixedUpdate()
        {
            if(!Initialized || !EnableSync)
            {
                return;
            }

            if(!HasAuthority)
            {
                InterpolateTransfromMode();
            }
        }

        protected override void PostDeserialize()
        {
            if(!EnableSync)
            {
                return;
            }

            // Only reports the replicated state; the transform itself is not moved here.
            DataUpdated?.Invoke(new NetTransformUpdate(Data.Position, Data.Rotation, NetTransformUpdateType.ReceiveData, Dirty));
        }

        private bool m_EnableSync = true;

        public bool EnableSync
        {
            get
            {
                return m_EnableSync;
            }
            set
            {
                m_EnableSync = value;
            }
        }

        /// <summary>
        /// Number representing how old is sent packet
        /// 8191 is max number of packets / bits if it approaches far enough,
        /// packets with largest numbers get stolen by older packets and our packets "deep in time" become lost
        /// Hence their interpolation gets lost and it gets extrapolated, also we won't receive any "fresh" updates
        /// No method to combat with "time deep" must be made, it has to be saved
        /// therefore this number can be changed to 2 bytes if it is needed (to 65536)
        /// </summary>
        private uint m_Sequence = 0;
        private int m_LastSequence;

        /// <summary>
        /// The sequence uses bits 0 to 12, so it wraps every 8192 packets; the three flag bits sit
        /// above it in the same ushort.
        /// </summary>
        private const int SEQUENCE_MASK = 0b0000_0000_0000_0000_0001_1111_1111_1111;
        private const int POSITION_BIT  = 0b0000_0000_0000_0000_1000_0000_0000_0000;
        private const int ROTATION_BIT  = 0b0000_0000_0000_0000_0100_0000_0000_0000;
        private const int EXTRAPOLATE_BIT = 0b0000_0000_0000_0000_0010_0000_0000_0000;

        /// <summary>
        /// Static, so one writer is shared by every instance; each send rewinds it with SeekZero
        /// before writing.
        /// </summary>
        static Transport.NetworkWriter m_CachedWriter = new Transport.NetworkWriter();
        private void NetTransformUpdateHandler(byte[] data)
        {
            // Authority peers produce these packets and so drop incoming ones, as do peers with
            // sync turned off.
            if(HasAuthority || !EnableSync)
            {
                return;
            }

            var reader = new Transport.NetworkReader(data);
            var dataHeader = reader.ReadUInt16();

            var sequence = dataHeader & SEQUENCE_MASK;

            m_InterpolationTime = 0f;
            m_Interpolating = true;
            m_Extrapolate = (dataHeader & EXTRAPOLATE_BIT) > 0;

            // Fields are read in the order the sender writes them, position before rotation, each
            // only when its flag bit is set; both sides must keep that order.
            if((dataHeader & POSITION_BIT) > 0)
            {
                m_TargetSyncPosition = NetTransformData.DeserializePosition(reader, false);
            }

            if((dataHeader & ROTATION_BIT) > 0)
            {
                m_TargetSyncRotation = NetTransformData.DeserializeRotation3D(reader, NetworkTransform.AxisSyncMode.AxisXYZ, true);
            }

            var distance = Vector3.Distance(transform.position, m_TargetSyncPosition);

            if(distance == 0f)
            {
                m_MoveDir = Vector3.zero;
            }
            else
            {
                m_MoveDir = (m_TargetSyncPosition - transform.position) / distance;
            }

            // The speed reached so far in the current blend becomes the new start, so a packet
            // arriving mid-blend continues from the current speed instead of jumping.
            m_StartSpeed = Mathf.Lerp(m_StartSpeed, m_TargetSpeed, Mathf.Clamp01(m_SpeedTime));
            m_SpeedTime = 0f;

            // The speed that covers the gap in one period: a 1 unit gap with the 0.154 s default
            // period gives about 6.5 units per second.
            m_TargetSpeed = distance / InterpolationPeriod;

            // Gaps of 5 units or more, or movement interpolation set to zero, teleport the object
            // and end the glide; the speed values above are still updated.
            if(distance >= SNAP_THRESHOLD || m_InterpolateMovement == 0f)
            {
                transform.position = m_TargetSyncPosition;
                m_Interpolating = false;
            }

            m_LastSequence = sequence;
            m_LastReceive = Time.realtimeSinceStartup;

            if(m_RecordPackets)
            {
                DebugAddSnapshot(m_TargetSyncPosition);
            }

            DataUpdated?.Invoke(new NetTransformUpdate(m_TargetSyncPosition, m_TargetSyncRotation, NetTransformUpdateType.ReceiveRpc, Dirty));
        }

        public void AuthUpdateTileCode()
        {
            if(!HasAuthority)
            {
                Debug.LogError("Can't update tile code without authority!");
                return;
            }

            // Data.Position is refreshed as well, so the replicated position matches the tile code
            // sent with it.
            Data.Position = this.transform.position;
            Identity.UpChangeTileCode(TileTemplate.GetIndex(transform.position).ToCode());
            SetDirty("UpdateTileCode");
        }

        public void AuthForceUpdateTransform(Vector3 position, Quaternion rotation)
        {
            if(!HasAuthority)
            {
                return;
            }

            // Resetting the last send time makes the next interval check pass at once.
            m_LastSendTime = float.MinValue;

            transform.position = position;
            transform.rotation = rotation;

            // Position and rotation are both sent, without the extrapolation flag.
            AuthUpdateTransform("Force update position", true, true, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Enabling snaps to the replicated state and resets the targets, so a receiver does
            // not glide from where it was disabled.
            transform.position = m_TargetSyncPosition = Data.Position;
            transform.rotation = m_TargetSyncRotation = Data.Rotation;
        }

        protected override void PreSerialize()
        {
            if(!EnableSync)
            {
                return;
            }

            if(Rigidbody != null)
            {
                Data.Kinematic = Rigidbody.isKinematic;
            }

            var position = this.Data.Position = transform.position;
            var rotation = this.Data.Rotation = transform.rotation;

            // Objects without a Rigidbody replicate zero velocity.
            Data.Velocity = Rigidbody == null ? Vector3.zero : Rigidbody.velocity;

            DataUpdated?.Invoke(new NetTransformUpdate(position, rotation, NetTransformUpdateType.SendData, Dirty));
        }

        private void AuthUpdateTransform(string reason, bool sendPosition = true, bool sendRotation = true, bool extrapolate = false)
        {
            // Each unreliable send also updates the tile code and marks Data dirty, so the
            // replicated state follows the packet.
            AuthUpdateTileCode();
            SetDirty(reason);

            m_CachedWriter.SeekZero();
            // A sequence of 8193 is sent as 1, because only the low 13 bits survive the mask.
            var packetHeader = (ushort)(m_Sequence & SEQUENCE_MASK);

            if(sendPosition)
            {
                packetHeader |= POSITION_BIT;
            }

            if(sendRotation)
            {
                packetHeader |= ROTATION_BIT;
            }

            if(extrapolate)
            {
                packetHeader |= EXTRAPOLATE_BIT;
            }

            m_CachedWriter.Write(packetHeader);

            if(sendPosition)
            {
                // Sent values are kept in m_SendPosition and m_SendRotation, which
                // ShouldSendUpdate compares against next time.
                NetTransformData.SerializePosition(m_CachedWriter, m_SendPosition = transform.position, false);
            }

            if(sendRotation)
            {
                NetTransformData.SerializeRotation3D(m_CachedWriter, m_SendRotation = transform.rotation, NetworkTransform.AxisSyncMode.AxisXYZ, true);
            }

            SendRawRpc((short)CustomMsgType.NetTransformUpdate, m_CachedWriter.ToArray(), false, Channel.Unreliable);
            m_Sequence++;

            m_LastSendTime = CurrentTime;

            DataUpdated?.Invoke(new NetTransformUpdate(m_SendPosition, m_SendRotation, NetTransformUpdateType.SendRpc, Dirty));
        }

        public struct ShouldSendUpdateResult
        {
            public bool SendUpdate;
            public bool IntervalPassed;
            public bool SendPosition;
            public bool SendRotation;
        }

        public ShouldSendUpdateResult ShouldSendUpdate()
        {
            ShouldSendUpdateResult result = new ShouldSendUpdateResult();

            // Nothing is sent before the interval passes; after it, position must move more than
            // about 0.032 units (0.001 squared distance) or rotation turn more than 0.1 degrees.
            if(CurrentTime - m_LastSendTime > m_UnreliableSendInterval)
            {
                result.IntervalPassed = true;

                // Compare with the parameters that were sent last time
                result.SendPosition = (transform.position - m_SendPosition).sqrMagnitude > 0.001f;
                result.SendRotation = Quaternion.Angle(transform.rotation, m_SendRotation) > 0.1f;

                result.SendUpdate = result.SendPosition || result.SendRotation;
            }
            else
            {
                result.SendUpdate = false;
            }

            return result;
        }

        private static int ToMS(float seconds)
        {
            return Mathf.RoundToInt(seconds * 1000f);
        }

        private void InterpolateTransfromMode()
        {
            if(m_Interpolating)
            {
                // m_SpeedTime advances in units of SPEED_CHANGE_PERIOD, and the speed blend is
                // clamped once it reaches 1.
                m_InterpolationTime += Time.fixedDeltaTime;
                m_SpeedTime += Time.fixedDeltaTime / SPEED_CHANGE_PERIOD;

                var currentSpeed = Mathf.Lerp(m_StartSpeed, m_TargetSpeed, Mathf.Clamp01(m_SpeedTime));

                transform.position = transform.position + m_MoveDir * (currentSpeed * Time.fixedDeltaTime);

                // The glide ends after one interpolation period unless the sender set the
                // extrapolation flag; then it keeps moving at the current speed until the next
                // packet.
                m_Interpolating = m_InterpolationTime < InterpolationPeriod || m_Extrapolate;

                if(m_LogExtrapolation && m_InterpolationTime >= InterpolationPeriod && m_Extrapolate)
                {
                    Debug.LogFormat("Extrapolation: time {0}ms, speed {1}",
                        ToMS(m_InterpolationTime - InterpolationPeriod), currentSpeed);
                }
            }

            // Rotation is smoothed every fixed step, even when position is not gliding.
            if(m_InterpolateRotation != 0)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, m_TargetSyncRotation, Time.fixedDeltaTime * m_InterpolateRotation * 10);
            }
            else
            {
                transform.rotation = m_TargetSyncRotation;
            }
        }

        public override string DebugInfo =>
            base.DebugInfo+
            $"\nPos: {transform.position}" +
            $"\nData Pos: {Data.Position}" +
            $"\nSqrDistance: {(transform.position - Data.Position).sqrMagnitude}" +
            $"\nRot: {transform.rotation.eulerAngles}" +
            $"\nData rot: {Data.Rotation.eulerAngles}" +
            $"\nAngle: {Quaternion.Angle(transform.rotation, Data.Rotation)}"
            ;
    }
}
