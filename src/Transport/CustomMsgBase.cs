/*
 * Base for custom messages; each subclass reports its own message type id.
 */
using UnityEngine.Networking;

namespace Transport
{
    public abstract class CustomMsgBase : MessageBase
    {
       public abstract CustomMsgType MsgType { get; }
    }
}
