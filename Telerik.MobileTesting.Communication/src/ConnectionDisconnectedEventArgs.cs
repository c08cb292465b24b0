/*
 * Event data for a disconnection: its reason and whether connecting failed.
 */
using System;

namespace Telerik.MobileTesting.Communication
{
	public class ConnectionDisconnectedEventArgs : EventArgs
	{
		public bool FailedToConnect { get; set; }

		public DisconnectionReason Reason { get; set; }
	}
}
