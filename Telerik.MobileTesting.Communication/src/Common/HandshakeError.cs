/*
 * Reasons the server gave for refusing a handshake, mapped from its error codes.
 */
namespace Telerik.MobileTesting.Communication.Common
{
	public enum HandshakeError
	{
		ProtocolMismatch,
		SharedKeyInvalid,
		MaxClientsReached,
		UnknownError
	}
}
