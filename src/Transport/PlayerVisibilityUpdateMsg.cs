/*
 * A message with no payload beyond its type id.
 */
using UnityEngine.Networking;

namespace Transport
{
    class PlayerVisibilityUpdateMsg : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.PlayerVisibilityUpdate; } }
    }
}
