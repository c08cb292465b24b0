/*
 * Why a connection ended: a close by the server counts as WebsocketUnexpectedlyClosed.
 */
namespace Telerik.MobileTesting.Communication
{
	public enum DisconnectionReason
	{
		ClientCalledDisconnect,
		ClientCalledSuspend,
		WebsocketUnexpectedlyClosed
	}
}
