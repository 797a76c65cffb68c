/*
 * Internal handler for client- and server-originated create requests, each tagged with a ClientId.
 */
namespace Transport
{
	internal interface IServerObjectCreateHandler
	{
		void HandleClientRequest(ClientObjectCreateRequest request, ClientId client);

		void HandleServerRequest(ServerObjectCreateRequest request, ClientId client);
	}
}
