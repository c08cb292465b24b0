/*
 * Adapts a WebSocket4Net client socket to IWebSocket. Each library event is raised again with this
 * wrapper as the sender, and message text and error exceptions are repacked into the
 * IWebSocketEventArgs classes, while Open, Send and Dispose go straight through.
 */
using System;
using WebSocket4Net;

namespace Telerik.MobileTesting.Communication.WebSockets
{
	/// <summary>
	/// IWebSocket over a WebSocket4Net client socket.
	/// </summary>
	public class WebSocket4NetWebSocket : IWebSocket
	{
		private readonly WebSocket _webSocket;

		public event EventHandler Opened;

		public event EventHandler Closed;

		public event EventHandler<IWebSocketEventArgs> MessageReceived;

		public event EventHandler<IWebSocketEventArgs> Error;

		public WebSocket4NetWebSocket(string uri, string subProtocol)
		{
			_webSocket = new WebSocket(uri, subProtocol);
			// Each lambda reads the event's delegate at the moment the library fires, so handlers
			// added after construction are still reached.
			_webSocket.Opened += (s, e) => Utilities.SafeEventCall(Opened, this, e);
			_webSocket.Closed += (s, e) => Utilities.SafeEventCall(Closed, this, e);
			_webSocket.MessageReceived += (s, e) => Utilities.SafeEventCall<IWebSocketEventArgs>(MessageReceived, this, new WebSocketMessageReceivedEventArgs { Message = e.Message });
			_webSocket.Error += (s, e) => Utilities.SafeEventCall<IWebSocketEventArgs>(Error, this, new WebSocketErrorEventArgs { Exception = e.Exception });
		}

		public bool CanClose
		{
			// Reports true only while open, even though Close below would also close a socket that
			// is still connecting.
			get { return _webSocket.State == WebSocketState.Open; }
		}

		public void Open()
		{
			_webSocket.Open();
		}

		public void Close()
		{
			// In any other state, such as already closed, Close does nothing.
			if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.Connecting)
			{
				_webSocket.Close();
			}
		}

		public void Send(string message)
		{
			_webSocket.Send(message);
		}

		public void Dispose()
		{
			_webSocket.Dispose();
		}
	}
}
