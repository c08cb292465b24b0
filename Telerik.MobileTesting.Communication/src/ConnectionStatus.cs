/*
 * Lifecycle of a connection: Connecting lasts until the server accepts the handshake.
 */
namespace Telerik.MobileTesting.Communication
{
	public enum ConnectionStatus
	{
		Disconnected,
		Connecting,
		Connected
	}
}
