using System;

namespace Telerik.MobileTesting.Communication
{
	/// <summary>
	/// Arguments for onError; Description comes from the handshake failure.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		public ErrorType Error { get; set; }

		public string Description { get; set; }
	}
}
