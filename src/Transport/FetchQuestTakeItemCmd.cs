/*
 * Declares a command message whose message type is the FetchQuestTakeItemCmd value of
 * CustomMsgType.
 */
using UnityEngine.Networking;

namespace Transport
{
    // Server-Side Messages
    // ====================
    //

    public class FetchQuestTakeItemCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.FetchQuestTakeItemCmd; } }
    }
}
