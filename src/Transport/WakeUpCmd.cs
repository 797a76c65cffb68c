/*
 * Internal command with no fields, sent under the WakeUpCmd type id.
 */
using UnityEngine.Networking;

namespace Transport
{
    class WakeUpCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType => CustomMsgType.WakeUpCmd;
    }
}
