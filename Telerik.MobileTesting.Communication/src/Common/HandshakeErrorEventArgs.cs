/*
 * Event data for a handshake failure: its kind and a description.
 */
using System;

namespace Telerik.MobileTesting.Communication.Common
{
	public class HandshakeErrorEventArgs : EventArgs
	{
		public HandshakeError Error { get; set; }

		public string Description { get; set; }
	}
}
