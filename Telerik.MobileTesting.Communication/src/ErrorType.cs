/*
 * Handshake refusals as the connection handler reports them through its onError event.
 */
namespace Telerik.MobileTesting.Communication
{
	public enum ErrorType
	{
		HandshakeProtocolMismatch,
		HandshakeSharedKeyInvalid,
		HandshakeMaxClientsReached,
		HandshakeUnknownError
	}
}
