using System;

namespace Telerik.MobileTesting.Communication.WebSockets
{
	/// <summary>
	/// The socket that ConnectionHandler drives; Closed also follows a failed Open.
	/// </summary>
	public interface IWebSocket : IDisposable
	{
		event EventHandler Opened;

		event EventHandler Closed;

		event EventHandler<IWebSocketEventArgs> MessageReceived;

		event EventHandler<IWebSocketEventArgs> Error;

		bool CanClose { get; }

		void Open();

		void Close();

		void Send(string message);
	}
}
