namespace Transport
{
    /// <summary>
    /// RPC, worthy of call, that will inform everybody, when wendigo will appear.
    /// </summary>
    public class WendigoAppearingEffectRpc : RpcMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.WendigoAppearingEffectRpc; } }
    }
}
