/*
 * Carries an Effect in a server-to-client RPC: the base header goes first, then the Effect's own
 * encoding, which Deserialize reads back in the same order.
 */
using KeyValueStorage;
using Transport;

namespace NewNetMsg
{
    public class ActorRemoveEffectRpc : RpcMsgBase
    {
        public Effect Effect;
        
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            
            Effect.Serialize(writer);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            
            Effect = new Effect();
            // The effect is parsed with the fixed format version v0_12_10, so Effect.Serialize
            // must emit that layout.
            Effect.Deserialize(reader, FormatVersion.v0_12_10);
        }

        public override CustomMsgType MsgType => CustomMsgType.ActorRemoveEffectRpc;
    }
}
