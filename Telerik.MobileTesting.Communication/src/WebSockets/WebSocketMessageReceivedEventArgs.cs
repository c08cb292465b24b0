/*
 * Carries the text of one received socket message to handlers.
 */
using System;

namespace Telerik.MobileTesting.Communication.WebSockets
{
	public class WebSocketMessageReceivedEventArgs : EventArgs, IWebSocketEventArgs
	{
		public string Message { get; set; }
	}
}
