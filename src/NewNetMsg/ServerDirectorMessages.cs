/*
 * Declares small network messages, each a command or RPC subclass that adds a few fields after its
 * base header. Every Serialize calls the base first and then writes its fields, and the matching
 * Deserialize reads the same fields in the same order with matching encodings: packed UIDs, raw
 * ints and floats, Unity vectors and quaternions, and Item's own format. Classes with no overrides
 * send only the base header, so their message type alone carries the meaning. Changing a field's
 * order or encoding on one side needs the same change on the other.
 */
using Transport;
using KeyValueStorage;
using UnityEngine;

namespace NewNetMsg
{
    /// <summary>
    /// Sends the UID of one terminal as a command; the UID is cast to uint and packed on write,
    /// then cast back on read.
    /// </summary>
    public class El_Kostil_Ending_two_Rpc_Garbage_Rewёrk:CmdMsgBase
    {
        public UID EndngTerminalUID;
        public override CustomMsgType MsgType => CustomMsgType.El_Kostil_Ending_two_Rpc_Garbage_RewёrkCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            EndngTerminalUID = (UID)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)EndngTerminalUID);
        }
    }

    public class SetTeleportPartActiveCmd : CmdMsgBase
    {
        public TeleportPart TeleportPart;
        public bool Active;
        
        public override CustomMsgType MsgType => CustomMsgType.SetTeleportPartActiveCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            // TeleportPart travels as a single byte, so only enum values 0 to 255 round-trip;
            // Active follows as a bool.
            writer.Write((byte) TeleportPart);
            writer.Write(Active);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            TeleportPart = ((TeleportPart) reader.ReadByte());
            Active = reader.ReadBoolean();
        }
    }

    public class InvAddOrThrowCmd : CmdMsgBase
    {
        public Item Item;
        public Vector3 DropPosition;
        
        public override CustomMsgType MsgType => CustomMsgType.InvAddOrThrow;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            // The item comes before the drop position, so the Item constructor must consume
            // exactly what Item.Serialize writes, or DropPosition is read from the wrong bytes.
            Item.Serialize(writer);
            writer.Write(DropPosition);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            Item = new Item(reader, FormatVersion.v0_12_10);
            
            DropPosition = reader.ReadVector3();
        }
    }

    public class SetTransformCmd : CmdMsgBase
    {
        public Vector3 Position;
        /// <summary>
        /// The identity default matters because a default Quaternion is all zeros, which is not a
        /// valid rotation; a sender that only sets Position still sends a usable rotation.
        /// </summary>
        public Quaternion Rotation = Quaternion.identity;
        
        public override CustomMsgType MsgType => CustomMsgType.SetTransformCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.Write(Position);
            writer.Write(Rotation);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            Position = reader.ReadVector3();
            Rotation = reader.ReadQuaternion();
        }
    }

    public class ItemPickupedNotifyCmd : CmdMsgBase
    {
        public Item Item;
        
        public override CustomMsgType MsgType => CustomMsgType.ItemPickupedNotifyCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            Item.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);

            // Like the other item messages here, the Item is parsed with format v0_12_10.
            Item = new Item(reader, FormatVersion.v0_12_10);
        }
    }

    public class PlayTeleporterFXCmd : CmdMsgBase
    {
        public bool Activate;
        /// <summary>
        /// Duration is 3 if the sender leaves it unset; on the receiving side Deserialize
        /// overwrites this default with the value sent.
        /// </summary>
        public float Duration = 3f;
        
        public override CustomMsgType MsgType => CustomMsgType.PlayerTeleporterFXCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            // Deserialize is declared before Serialize here, but both handle Activate first and
            // Duration second.
            Activate = reader.ReadBoolean();
            Duration = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.Write(Activate);
            writer.Write(Duration);
        }
    }

    /// <summary>
    /// Same payload and layout as PlayTeleporterFXCmd, including the default Duration of 3, but
    /// sent as an RPC under its own message type.
    /// </summary>
    public class PlayTeleporterFXRpc : RpcMsgBase
    {
        public bool Activate;
        public float Duration = 3f;

        public override CustomMsgType MsgType => CustomMsgType.PlayerTeleporterFXRpc;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            Activate = reader.ReadBoolean();
            Duration = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.Write(Activate);
            writer.Write(Duration);
        }
    }

    /// <summary>
    /// Header-only command: the message type is the whole payload.
    /// </summary>
    public class ReturnToStartTileCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.ReturnToStartTile;
    }

    public class ChangeBuildingStateEnterPositionCmd : CmdMsgBase
    {
        public Vector3 EnterPosition;
        
        public override CustomMsgType MsgType => CustomMsgType.ChangeBuildingStateEnterPositionCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            // The position goes out as a raw Vector3, read back with ReadVector3 in Deserialize.
            writer.Write(EnterPosition);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            EnterPosition = reader.ReadVector3();
        }
    }

    /// <summary>
    /// Header-only command with no fields of its own.
    /// </summary>
    public class PeriscopeStateCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.PeriscopeStateCmd;
    }

    /// <summary>
    /// Same layout as ChangeBuildingStateEnterPositionCmd, one Vector3 after the header, under a
    /// different message type.
    /// </summary>
    public class TurretStateCmd : CmdMsgBase
    {
        public Vector3 EnterPosition;
        
        public override CustomMsgType MsgType => CustomMsgType.TurretStateCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.Write(EnterPosition);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            EnterPosition = reader.ReadVector3();
        }
    }

    public class CloseWindowCmd : CmdMsgBase
    {
        public BrandNewUI.WindowType WindowType;
        public UID WindowOwner;
        
        public override CustomMsgType MsgType => CustomMsgType.CloseWindowCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            // WindowType is sent as a full 32-bit int, unlike the byte used for TeleportPart, so
            // any enum value round-trips; the owner UID follows in packed form.
            writer.Write(((int) WindowType));
            writer.WritePackedUInt32((uint) WindowOwner);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            WindowType = ((BrandNewUI.WindowType) reader.ReadInt32());
            WindowOwner = ((UID) reader.ReadPackedUInt32());
        }
    }

    /// <summary>
    /// Shares CloseWindowCmd's layout exactly, differing only in base class and message type.
    /// </summary>
    public class CloseWindowRpc : RpcMsgBase
    {
        public BrandNewUI.WindowType WindowType;
        public UID WindowOwner;
        
        public override CustomMsgType MsgType => CustomMsgType.CloseWindowRpc;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.Write(((int) WindowType));
            writer.WritePackedUInt32((uint) WindowOwner);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            WindowType = ((BrandNewUI.WindowType) reader.ReadInt32());
            WindowOwner = ((UID) reader.ReadPackedUInt32());
        }
    }

    /// <summary>
    /// Same layout as CloseWindowRpc; the message type alone tells the receiver whether to open or
    /// close the window.
    /// </summary>
    public class OpenWindowRpc : RpcMsgBase
    {
        public BrandNewUI.WindowType WindowType;
        public UID WindowOwner;
        
        public override CustomMsgType MsgType => CustomMsgType.OpenWindowRpc;
        
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.Write(((int) WindowType));
            writer.WritePackedUInt32((uint) WindowOwner);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            WindowType = ((BrandNewUI.WindowType) reader.ReadInt32());
            WindowOwner = ((UID) reader.ReadPackedUInt32());
        }
    }

    public class SetSurvivedDaysCmd : CmdMsgBase
    {
        public UID PlayerUID;
        public int DaysSurvived;
        
        public override CustomMsgType MsgType => CustomMsgType.SetSurvivedDaysCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.WritePackedUInt32((uint) PlayerUID);
            // DaysSurvived is a plain 32-bit int, so negative values round-trip too; the player
            // UID before it is packed.
            writer.Write(DaysSurvived);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            PlayerUID = ((UID) reader.ReadPackedUInt32());
            DaysSurvived = reader.ReadInt32();
        }
    }

    public class ShowProjectileThrowingRpc : RpcMsgBase
    {
        public string PrefabId;
        public Vector3 Position;
        public Vector3 InitialVelocity;
        public Quaternion Rotation;
        
        public override CustomMsgType MsgType => CustomMsgType.ShowProjectileThrowingRpc;
        
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            // The string comes first, then two Vector3s and a rotation; both Vector3s have the
            // same encoding, so swapping their order on one side would silently exchange position
            // and velocity.
            writer.Write(PrefabId);
            writer.Write(Position);
            writer.Write(InitialVelocity);
            writer.Write(Rotation);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            PrefabId = reader.ReadString();
            Position = reader.ReadVector3();
            InitialVelocity = reader.ReadVector3();
            Rotation = reader.ReadQuaternion();
        }
    }

    /// <summary>
    /// Has the same layout as Q14CarTerminalRemovePassengerCmd below: only the message type tells
    /// adding a passenger from removing one.
    /// </summary>
    public class Q14CarTerminalAddPassengerCmd : CmdMsgBase
    {
        public UID Player;
        public override CustomMsgType MsgType => CustomMsgType.Q14CarTerminalAddPassengerCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)Player);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Player = (UID)reader.ReadPackedUInt32();
        }
    }

    public class Q14CarTerminalRemovePassengerCmd : CmdMsgBase
    {
        public UID Player;
        public override CustomMsgType MsgType => CustomMsgType.Q14CarTerminalRemovePassengerCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint) Player);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Player = (UID) reader.ReadPackedUInt32();
        }
    }

    /// <summary>
    /// Carries one step name as a string after the header.
    /// </summary>
    public class TutorialCompleteStepCmd : CmdMsgBase
    {
        public string StepName;
        public override CustomMsgType MsgType => CustomMsgType.TutorialCompleteStepCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            StepName = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(StepName);
        }
    }

    /// <summary>
    /// Header-only RPC with no fields of its own.
    /// </summary>
    public class WendigoTeleportingRpc : RpcMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.WendigoTeleportingRpc;
    }
}
