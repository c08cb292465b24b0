/*
 * Checks the handshake and command rules on a ConnectionStateMachine with no socket behind it. The
 * test class is itself the IConnectionService, so each response the machine sends lands in a
 * blocking queue that Sent reads. Message wraps a data fragment in a fixed envelope and parses it
 * with MessageFactory, as a received socket text would be parsed. Tests send the client info
 * request before acceptance because the machine answers commands differently once the handshake is
 * accepted.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Telerik.MobileTesting.Communication;
using Telerik.MobileTesting.Communication.Common;
using Telerik.MobileTesting.Communication.Messages;
using Xunit;

namespace MobileTesting.Tests
{
	/// <summary>
	/// The handshake and command rules, through the state machine and MessageFactory.
	/// </summary>
	public class CommunicationRulesTests : IConnectionService
	{
		/// <summary>
		/// Blocking, so that Sent can wait up to ten seconds for a response that arrives later;
		/// responses are taken in the order they were sent.
		/// </summary>
		private readonly BlockingCollection<ResponseMessage> _sent = new BlockingCollection<ResponseMessage>();
		private readonly ConnectionStateMachine _machine;

		/// <summary>
		/// xUnit builds a new instance for every test, so each test starts with a fresh, started
		/// machine and an empty queue.
		/// </summary>
		public CommunicationRulesTests()
		{
			_machine = new ConnectionStateMachine(this, new PlatformInfo(), null);
			_machine.Start();
		}

		void IConnectionService.Send(ResponseMessage message)
		{
			_sent.Add(message);
		}

		/// <summary>
		/// Ignored: these tests only look at the responses that are sent.
		/// </summary>
		void IConnectionService.Suspend()
		{
		}

		private JObject Sent()
		{
			ResponseMessage message;
			// Fails the test when nothing is sent within ten seconds; the response is turned into
			// JSON so that asserts can index paths such as data.result.reason.
			Assert.True(_sent.TryTake(out message, TimeSpan.FromSeconds(10)), "nothing sent");
			return JObject.FromObject(message);
		}

		private static ServerMessage Message(string data)
		{
			// Fixed ids around the data, e.g. data {"cmd":"x"} gives
			// {"id":"1","fromId":"2","toId":"3","data":{"cmd":"x"}}; data may also be broken JSON,
			// as in one case below.
			return MessageFactory.Create("{\"id\":\"1\",\"fromId\":\"2\",\"toId\":\"3\",\"data\":" + data + "}");
		}

		[Theory]
		[InlineData("{\"handshake\":\"hs_get_client_info\"}", typeof(HandshakeGetClientInfoMessage))]
		[InlineData("{\"handshake\":\"hs_accepted\"}", typeof(HandshakeAcceptedMessage))]
		[InlineData("{\"cmd\":\"x\",\"params\":{}}", typeof(CommandMessage))]
		[InlineData("{\"error\":{\"code\":180}}", typeof(ErrorMessage))]
		[InlineData("{\"handshake\":\"hs_other\"}", null)]
		[InlineData("{\"handshake\":5}", null)]
		[InlineData("{\"state\":\"suspend\"}", null)]
		[InlineData("null", null)]
		[InlineData("{\"cmd\":", null)]
		public void MessageFactoryClassifiesAndDrops(string data, Type expected)
		{
			// An unknown handshake name, a non-string handshake, a state message, null data and
			// broken JSON all give null instead of throwing.
			var message = Message(data);
			Assert.Equal(expected, message == null ? null : message.GetType());
		}

		[Theory]
		[InlineData(",\"serverVersion\":2", "2")]
		[InlineData(",\"serverVersion\":3", "3")]
		[InlineData(",\"serverVersion\":1", "3")]
		[InlineData(",\"serverVersion\":9", "3")]
		[InlineData("", "2")]
		public void ProtocolVersionIsNegotiatedWithinTheSupportedRange(string serverVersion, string expected)
		{
			// Versions 2 and 3 are echoed; any other given version, e.g. 1 or 9, is answered with
			// 3, and no version at all with 2.
			_machine.HandleMessage(Message("{\"handshake\":\"hs_get_client_info\"" + serverVersion + "}"));
			Assert.Equal(expected, (string)Sent()["data"]["version"]);
		}

		[Theory]
		[InlineData(180, HandshakeError.ProtocolMismatch)]
		[InlineData(151, HandshakeError.SharedKeyInvalid)]
		[InlineData(152, HandshakeError.MaxClientsReached)]
		[InlineData(500, HandshakeError.UnknownError)]
		public void HandshakeErrorCodesAreMapped(int code, HandshakeError expected)
		{
			HandshakeErrorEventArgs reported = null;
			_machine.onHandshakeError += (s, e) => reported = e;
			// The error comes after the client info request, while the handshake is still open,
			// and its description is passed on unchanged.
			_machine.HandleMessage(Message("{\"handshake\":\"hs_get_client_info\"}"));
			_machine.HandleMessage(Message("{\"error\":{\"code\":" + code + ",\"description\":\"why\"}}"));
			Assert.Equal(expected, reported.Error);
			Assert.Equal("why", reported.Description);
		}

		private class PendingHandler : ICommandHandler
		{
			public Task<ResponseMessage> ExecuteCommand(CommandMessage message)
			{
				return new TaskCompletionSource<ResponseMessage>().Task;
			}
		}

		private class FaultingHandler : ICommandHandler
		{
			public Task<ResponseMessage> ExecuteCommand(CommandMessage message)
			{
				return Task.FromException<ResponseMessage>(new InvalidOperationException("fault"));
			}
		}

		[Fact]
		public void CommandFailuresAreExplained()
		{
			_machine.HandleMessage(Message("{\"handshake\":\"hs_get_client_info\"}"));
			// Takes the client info response so that the next Sent reads a command response.
			Sent();
			_machine.HandleMessage(Message("{\"handshake\":\"hs_accepted\"}"));

			_machine.HandleMessage(Message("{\"cmd\":\"x\"}"));
			Assert.Equal("'x' is not a recognized automation command.", (string)Sent()["data"]["result"]["reason"]);
			// A blank command name and, after acceptance, an error message both get the no-command
			// reason.
			_machine.HandleMessage(Message("{\"cmd\":\" \"}"));
			Assert.Equal("The received message did not contain a command.", (string)Sent()["data"]["result"]["reason"]);
			_machine.HandleMessage(Message("{\"error\":{\"code\":1}}"));
			Assert.Equal("The received message did not contain a command.", (string)Sent()["data"]["result"]["reason"]);

			// Registers on the process-wide factory; a handler whose task faults has its exception
			// message sent as the reason.
			CommandHandlerFactory.Instance.AddCommandHandler("test.fault", m => new FaultingHandler());
			_machine.HandleMessage(Message("{\"cmd\":\"test.fault\"}"));
			Assert.Equal("fault", (string)Sent()["data"]["result"]["reason"]);

			CommandHandlerFactory.Instance.AddCommandHandler("test.pending", m => new PendingHandler());
			// This handler's task never completes, so the next command is refused while it is
			// still running.
			_machine.HandleMessage(Message("{\"cmd\":\"test.pending\"}"));
			_machine.HandleMessage(Message("{\"cmd\":\"x\"}"));
			Assert.Equal("Cannot handle commands while executing automation step.", (string)Sent()["data"]["result"]["reason"]);
		}
	}
}
