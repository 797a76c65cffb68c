/*
 * Network behaviour contract that exposes a service locator and an identity and sends typed
 * commands.
 */
namespace NetObjects
{
	public interface INetBahaviour
	{
		GameServiceLocator Locator { get; }

		NetIdentity Identity { get; }

		void SendCommand<T>(T msg) where T : Transport.CmdMsgBase;
	}
}
