/*
 * Runs a loopback WebSocket endpoint for tests: the constructor starts an HttpListener and a
 * background loop that upgrades one request at a time, echoing the client's requested subprotocol.
 * Each received text read is queued, and Receive takes from that queue with a 15-second timeout
 * and parses the text as JSON. The loop sets the connected flag after an upgrade and clears it on
 * close or error, and Send waits on that flag.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MobileTesting.Tests
{
	/// <summary>
	/// A WebSocket server on loopback that takes one client at a time.
	/// </summary>
	public sealed class TestServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly BlockingCollection<string> _received = new BlockingCollection<string>();
		private WebSocket _socket;

		public string SubProtocol { get; private set; }
		private readonly ManualResetEventSlim _connected = new ManualResetEventSlim();
		public Uri Uri { get; }

		public TestServer(int port = 0)
		{
			// The ws Uri and the http prefix must share the port, because the upgrade arrives as
			// an ordinary HTTP request.
			port = port == 0 ? FreePort() : port;
			Uri = new Uri("ws://localhost:" + port);
			_listener.Prefixes.Add("http://localhost:" + port + "/");
			_listener.Start();
			Task.Run(AcceptLoop);
		}

		public static int FreePort()
		{
			// Port 0 makes the OS pick an unused port, and the probe is stopped so the listener
			// can bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task AcceptLoop()
		{
			while (_listener.IsListening)
			{
				var buffer = new byte[65536];
				try
				{
					var context = await _listener.GetContextAsync();
					// If the header is absent this is null, and no subprotocol is negotiated.
					SubProtocol = context.Request.Headers["Sec-WebSocket-Protocol"];
					_socket = (await context.AcceptWebSocketAsync(SubProtocol)).WebSocket;
					_connected.Set();
					while (true)
					{
						var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
						if (result.MessageType == WebSocketMessageType.Close)
						{
							_connected.Reset();
							await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
							break;
						}
						// Only result.Count bytes are decoded, giving one queued string per read.
						_received.Add(Encoding.UTF8.GetString(buffer, 0, result.Count));
					}
				}
				catch (Exception)
				{
				}
				// This runs after a close or any exception, so the next pass waits for a new
				// client.
				_connected.Reset();
				if (_socket != null)
				{
					_socket.Dispose();
				}
			}
		}

		public void Send(string text)
		{
			Assert.True(_connected.Wait(TimeSpan.FromSeconds(15)), "no client");
			_socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
		}

		/// <summary>
		/// Sends a server message with the given data and returns its id.
		/// </summary>
		public string SendData(string data)
		{
			var id = Guid.NewGuid().ToString();
			// The data is spliced in raw, so it must already be JSON text, such as {"x":1}.
			Send("{\"id\":\"" + id + "\",\"fromId\":\"" + Guid.NewGuid() + "\",\"toId\":\"" + Guid.NewGuid() + "\",\"data\":" + data + "}");
			return id;
		}

		public JObject Receive()
		{
			string text;
			if (!_received.TryTake(out text, TimeSpan.FromSeconds(15)))
			{
				throw new TimeoutException("Nothing received.");
			}
			return JObject.Parse(text);
		}

		public string ReceiveReason()
		{
			// This expects the shape {"data":{"result":{"reason":...}}}.
			return (string)Receive()["data"]["result"]["reason"];
		}

		public void CloseClient()
		{
			// The flag is cleared first, so Send waits for a new client rather than using the
			// closing socket.
			_connected.Reset();
			_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
		}

		public void Dispose()
		{
			// Once the listener is closed, the pending GetContextAsync fails and IsListening turns
			// false, which ends AcceptLoop.
			_listener.Close();
		}
	}
}
