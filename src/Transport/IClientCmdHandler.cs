/*
 * Sends typed commands, or raw commands given a message type and a receiver.
 */
namespace Transport
{
	public interface IClientCmdHandler
	{
		void SendCommand<T>(T cmd) where T : CmdMsgBase;

		void SendRawCommand(short msgType, byte[] cmd, uint receiver);
	}
}
