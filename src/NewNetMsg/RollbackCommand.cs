/*
 * Defines the wire header shared by rollback commands, and the reply sent for them.
 * RollbackCommand writes the target object's UID, a numeric ID and the sending client after the
 * base header, and leaves checking, applying and reverting to subclasses. Its Locator is never
 * serialized, so it must be assigned on each side before GetReceiver is used. RollbackCommandReply
 * sends a UID, an ID, a success flag and a target client, in that order.
 */
using Transport;
using KeyValueStorage;
using NetObjects;

namespace NewNetMsg
{
    public abstract class RollbackCommand : CustomMsgBase
    {
        public UID Receiver;
        
        public uint ID;
        public ClientId Sender;
        
        public GameServiceLocator Locator;

        public abstract bool Check();
        public abstract void RemoteApply(bool success);
        public abstract bool LocalApply();

        public abstract void Revert();

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            Receiver = ((UID) reader.ReadPackedUInt32());
            ID = (reader.ReadPackedUInt32());
            // The sender is read back from a single byte, matching the position where Serialize
            // writes Sender.Value.
            Sender = new ClientId(reader.ReadByte());
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.WritePackedUInt32((uint) Receiver);
            writer.WritePackedUInt32(ID);
            writer.Write(Sender.Value);
        }

        public NetIdentity GetReceiver()
        {
            return GetReceiver<NetIdentity>();
        }
        
        public T GetReceiver<T>() where T : class
        {
            // Resolves the UID through the locator's object creator; a null Locator throws a
            // NullReferenceException here.
            return Locator.ObjectCreator.Get<T>(Receiver);
        }
    }
    
    public class RollbackCommandReply : CustomMsgBase
    {
        public UID UID;
        public uint ID;
        public bool Success;
        public ClientId Target;
        
        public override CustomMsgType MsgType
        {
            get { return CustomMsgType.RollbackReply; }
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            // Read order mirrors Serialize: packed UID, packed ID, bool, then one byte for the
            // target client.
            UID = ((UID) reader.ReadPackedUInt32());
            ID = (reader.ReadPackedUInt32());
            Success = (reader.ReadBoolean());
            Target = new ClientId(reader.ReadByte());
        }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            writer.WritePackedUInt32((uint) UID);
            writer.WritePackedUInt32(ID);
            writer.Write(Success);
            writer.Write(Target.Value);
        }
    }
}
