/*
 * Carries the exception of a socket Error event to handlers.
 */
using System;

namespace Telerik.MobileTesting.Communication.WebSockets
{
	public class WebSocketErrorEventArgs : EventArgs, IWebSocketEventArgs
	{
		public Exception Exception { get; set; }
	}
}
