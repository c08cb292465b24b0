// Stand-in for the servers that these programs talk to (the automation server that drives the
// extension, and the order-list service of the console program). It only relays: each line
// read from standard input goes to every connected client as a text message, and each text
// message from a client is printed on standard output.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketServer
{
	class Program
	{
		static readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> Clients = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

		static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			var listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			Console.Error.WriteLine("Listening on ws://localhost:" + port + "/");
			Task.Run(() => AcceptLoop(listener));

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				foreach (var client in Clients.Keys)
				{
					Send(client, () => client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(line)), WebSocketMessageType.Text, true, CancellationToken.None));
				}
			}

			foreach (var client in Clients.Keys)
			{
				Send(client, () => client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
			}
			listener.Close();
		}

		/// <summary>
		/// One send at a time on a socket; a client that went away is only reported.
		/// </summary>
		static void Send(WebSocket client, Func<Task> send)
		{
			SemaphoreSlim gate;
			if (!Clients.TryGetValue(client, out gate))
			{
				return;
			}
			gate.Wait();
			try
			{
				send().Wait();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("Send failed: " + ex.GetBaseException().Message);
			}
			finally
			{
				gate.Release();
			}
		}

		static async Task AcceptLoop(HttpListener listener)
		{
			while (listener.IsListening)
			{
				var context = await listener.GetContextAsync();
				if (!context.Request.IsWebSocketRequest)
				{
					context.Response.StatusCode = 400;
					context.Response.Close();
					continue;
				}
				var subProtocol = context.Request.Headers["Sec-WebSocket-Protocol"];
				var socket = (await context.AcceptWebSocketAsync(subProtocol)).WebSocket;
				Console.Error.WriteLine("Connected: " + context.Request.Url.AbsolutePath + " (subprotocol: " + (subProtocol ?? "none") + ")");
				Clients[socket] = new SemaphoreSlim(1);
				_ = Task.Run(() => ReceiveLoop(socket));
			}
		}

		static async Task ReceiveLoop(WebSocket socket)
		{
			var buffer = new byte[65536];
			var message = new StringBuilder();
			try
			{
				while (true)
				{
					var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close)
					{
						if (socket.State == WebSocketState.CloseReceived)
							Send(socket, () => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
						break;
					}
					message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
					if (result.EndOfMessage)
					{
						Console.WriteLine(message);
						message.Clear();
					}
				}
			}
			catch (Exception)
			{
			}
			SemaphoreSlim gate;
			Clients.TryRemove(socket, out gate);
			socket.Dispose();
			Console.Error.WriteLine("Closed.");
		}
	}
}
