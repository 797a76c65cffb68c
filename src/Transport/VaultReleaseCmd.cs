namespace Transport
{
    /// <summary>
    /// Carries no payload; the message type alone is the request.
    /// </summary>
    public class VaultReleaseCmd : CmdMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.VaultReleaseCmd; } }
    }
}
