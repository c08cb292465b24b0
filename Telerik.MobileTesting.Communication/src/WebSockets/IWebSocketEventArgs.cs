/*
 * Marker type for the argument of a socket's MessageReceived and Error events.
 */
namespace Telerik.MobileTesting.Communication.WebSockets
{
	public interface IWebSocketEventArgs
	{
	}
}
