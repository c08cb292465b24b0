/*
 * Event data for an exception raised while handling a message, together with that message.
 */
using System;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
	public class ConnectionExceptionEventArgs : EventArgs
	{
		public Exception Exception { get; set; }
		public ServerMessage LastMessage { get; set; }
	}
}
