/*
 * Drives a real ConnectionHandler against a loopback TestServer and checks the order of its
 * events. Each handler event is recorded as a short string in a blocking queue, and NextEvent
 * takes the next one within 15 seconds, so tests assert exact sequences such as connecting then
 * connected. xUnit makes a new instance for every test, so each test has its own server and
 * handler; Dispose disconnects the handler before it disposes the server.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Telerik.MobileTesting.Communication;
using Telerik.MobileTesting.Communication.Messages;
using Xunit;

namespace MobileTesting.Tests
{
	/// <summary>
	/// The connection lifecycle through new ConnectionHandler(), against a loopback server.
	/// </summary>
	public class ConnectionHandlerTests : IDisposable
	{
		private readonly TestServer _server = new TestServer();
		private readonly ConnectionHandler _handler = new ConnectionHandler();
		private readonly BlockingCollection<string> _events = new BlockingCollection<string>();

		public ConnectionHandlerTests()
		{
			_handler.onConnecting += (s, e) => _events.Add("connecting");
			_handler.onConnected += (s, e) => _events.Add("connected");
			// Recorded as the reason and FailedToConnect, e.g. "disconnected
			// WebsocketUnexpectedlyClosed True" for a refused connection.
			_handler.onDisconnected += (s, e) => _events.Add("disconnected " + e.Reason + " " + e.FailedToConnect);
			_handler.onError += (s, e) => _events.Add("error " + e.Error + " " + e.Description);
			_handler.onException += (s, e) => _events.Add("exception " + e.Exception.GetType().Name);
		}

		private string NextEvent()
		{
			string e;
			Assert.True(_events.TryTake(out e, TimeSpan.FromSeconds(15)), "no event");
			return e;
		}

		/// <summary>
		/// Plays the server's side of the handshake, waiting for the client info reply before it
		/// sends acceptance.
		/// </summary>
		private void Handshake(TestServer server)
		{
			server.SendData("{\"handshake\":\"hs_get_client_info\",\"serverVersion\":3}");
			server.Receive();
			server.SendData("{\"handshake\":\"hs_accepted\"}");
		}

		private void ConnectAndAccept(TestServer server)
		{
			_handler.Connect(server.Uri);
			Assert.Equal("connecting", NextEvent());
			Handshake(server);
			Assert.Equal("connected", NextEvent());
		}

		[Fact]
		public void ConnectHandshakesAndIsConnected()
		{
			_handler.Connect(_server.Uri);
			Assert.Equal("connecting", NextEvent());

			// A command sent before the handshake is refused with a reason and not run; the socket
			// must also have asked for the ts-automation-protocol subprotocol.
			_server.SendData("{\"cmd\":\"x\"}");
			Assert.Equal("Expecting handshake message.", _server.ReceiveReason());
			Assert.Equal("ts-automation-protocol", _server.SubProtocol);

			var id = _server.SendData("{\"handshake\":\"hs_get_client_info\",\"serverVersion\":3}");
			var info = _server.Receive();
			// The reply names the request through responseToMessageId; a plain connect has no
			// resumeId, and the status stays Connecting until acceptance.
			Assert.Equal(id, (string)info["responseToMessageId"]);
			Assert.Equal("3", (string)info["data"]["version"]);
			Assert.Equal("wp8", (string)info["data"]["platformInfo"]["platformKey"]);
			Assert.Equal(Environment.MachineName, (string)info["data"]["platformInfo"]["name"]);
			Assert.Null((string)info["data"]["identity"]["resumeId"]);
			Assert.Equal(ConnectionStatus.Connecting, _handler.Status);

			_server.SendData("{\"handshake\":\"hs_accepted\"}");
			Assert.Equal("connected", NextEvent());
			Assert.Equal(ConnectionStatus.Connected, _handler.Status);
		}

		[Fact]
		public void ResumeParametersAnswerTheWaitingSenderAfterAcceptance()
		{
			Guid resumeId = Guid.NewGuid(), messageId = Guid.NewGuid(), senderId = Guid.NewGuid();
			// The resume values travel in the query string of the connect URI; crash=true turns
			// the answer to the waiting sender into a failure.
			_handler.Connect(new Uri(_server.Uri + "?resumeId=" + resumeId + "&messageId=" + messageId + "&senderId=" + senderId + "&crash=true"));

			_server.SendData("{\"handshake\":\"hs_get_client_info\"}");
			var info = _server.Receive();
			Assert.Equal(resumeId.ToString(), (string)info["data"]["identity"]["resumeId"]);
			_server.SendData("{\"handshake\":\"hs_accepted\"}");

			// Without being asked, the client then answers messageId, addressed to senderId, with
			// code 200 and the reason "Application crashed.".
			var response = _server.Receive();
			Assert.Equal(messageId.ToString(), (string)response["responseToMessageId"]);
			Assert.Equal(senderId.ToString(), (string)response["toId"]);
			Assert.Equal(200, (int)response["data"]["result"]["code"]);
			Assert.Equal("Application crashed.", (string)response["data"]["result"]["reason"]);
		}

		[Fact]
		public void HandshakeRefusalIsReportedWhenTheSocketCloses()
		{
			_handler.Connect(_server.Uri);
			Assert.Equal("connecting", NextEvent());
			_server.SendData("{\"handshake\":\"hs_get_client_info\"}");
			_server.Receive();

			_server.SendData("{\"error\":{\"code\":151,\"description\":\"Shared key invalid.\"}}");
			// The refusal arrives after the client info reply; onError is raised first, then
			// onDisconnected with FailedToConnect false.
			_server.CloseClient();

			Assert.Equal("error HandshakeSharedKeyInvalid Shared key invalid.", NextEvent());
			Assert.Equal("disconnected WebsocketUnexpectedlyClosed False", NextEvent());
		}

		private class EchoHandler : ICommandHandler
		{
			public Task<ResponseMessage> ExecuteCommand(CommandMessage message)
			{
				return Task.FromResult(message.CreateSuccessResponse((string)message.Parameters["text"]));
			}
		}

		[Fact]
		public void CommandsGoToTheirRegisteredHandler()
		{
			CommandHandlerFactory.Instance.AddCommandHandler("test.echo", m => new EchoHandler());
			// A handler factory that throws is reported through onException, not as a response.
			CommandHandlerFactory.Instance.AddCommandHandler("test.throw", m => { throw new InvalidOperationException(); });
			ConnectAndAccept(_server);

			var id = _server.SendData("{\"cmd\":\"test.echo\",\"params\":{\"text\":\"hello\"}}");
			var response = _server.Receive();
			// A success response carries code 100 and the handler's text as its reason, e.g.
			// "hello".
			Assert.Equal(id, (string)response["responseToMessageId"]);
			Assert.Equal(100, (int)response["data"]["result"]["code"]);
			Assert.Equal("hello", (string)response["data"]["result"]["reason"]);

			_server.SendData("{\"cmd\":\"test.throw\"}");
			Assert.Equal("exception InvalidOperationException", NextEvent());
		}

		// A new connection is started only from a new handler: onDisconnected is raised before
		// the old state machine is ended.
		[Fact]
		public void SuspendTellsTheServerAndCloses()
		{
			ConnectAndAccept(_server);
			_handler.Suspend();
			Assert.Equal("suspend", (string)_server.Receive()["data"]["state"]);
			Assert.Equal("disconnected ClientCalledSuspend False", NextEvent());
		}

		[Fact]
		public void ServerCloseIsUnexpected()
		{
			ConnectAndAccept(_server);
			// The server closes after acceptance, without the client asking.
			_server.CloseClient();
			Assert.Equal("disconnected WebsocketUnexpectedlyClosed False", NextEvent());
		}

		[Fact]
		public void DisconnectIsClientCalled()
		{
			ConnectAndAccept(_server);
			_handler.Disconnect();
			Assert.Equal("disconnected ClientCalledDisconnect False", NextEvent());
			Assert.Equal(ConnectionStatus.Disconnected, _handler.Status);
		}

		[Fact]
		public void ConnectElsewhereWhileConnectedMovesTheConnection()
		{
			ConnectAndAccept(_server);
			using (var other = new TestServer())
			{
				// Connecting elsewhere while connected first reports a ClientCalledDisconnect end,
				// then connects to the new server from the start.
				_handler.Connect(other.Uri);
				Assert.Equal("disconnected ClientCalledDisconnect False", NextEvent());
				Assert.Equal("connecting", NextEvent());
				Handshake(other);
				Assert.Equal("connected", NextEvent());
			}
		}

		[Fact]
		public void RefusedConnectionIsAFailureToConnect()
		{
			// Nothing listens on a free port, so the socket closes without ever opening and
			// FailedToConnect is true.
			_handler.Connect(new Uri("ws://localhost:" + TestServer.FreePort()));
			Assert.Equal("connecting", NextEvent());
			Assert.Equal("disconnected WebsocketUnexpectedlyClosed True", NextEvent());
		}

		public void Dispose()
		{
			_handler.Disconnect();
			_server.Dispose();
		}
	}
}
