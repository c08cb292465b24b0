/*
 * Owns one websocket connection to a server, tracks its status and reports changes through events.
 * Connect reads resume details from the URI query, opens a socket built by the factory, and passes
 * each parsed incoming message to a ConnectionStateMachine, which signals handshake success or
 * failure. A disconnect, suspend or unexpected close of a live connection is reported through
 * OnDisconnection. That method marks the handler Disconnected, disposes the socket, raises the
 * error and disconnection events, ends the state machine and, if Connect was called while
 * connected, connects to the new URI. Which Closed handler is attached to the socket decides the
 * reported reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Telerik.MobileTesting.Communication.Common;
using Telerik.MobileTesting.Communication.Messages;
using Telerik.MobileTesting.Communication.WebSockets;

namespace Telerik.MobileTesting.Communication
{
	public class ConnectionHandler : IConnectionService
	{
		private ConnectionStateMachine _stateMachine;

		private IPlatformInfo _platformInfo;

		/// <summary>
		/// Changed only by OnConnecting, OnConnected and OnDisconnection; Connect and Send branch
		/// on it.
		/// </summary>
		private ConnectionStatus _status = ConnectionStatus.Disconnected;

		private IWebSocket _webSocketConnection;
		
		private Func<string, IWebSocket> _webSocketFuncFactory;

		/// <summary>
		/// Stored by Connect while a connection exists, then consumed by OnDisconnection, which
		/// connects there once the old connection is torn down.
		/// </summary>
		private Uri _reconnectUri;
		
		/// <summary>
		/// Set when the state machine reports a handshake failure; OnDisconnection then raises
		/// onError before onDisconnected, and clears it afterwards.
		/// </summary>
		private HandshakeErrorEventArgs handshakeError;

		/// <summary>
		/// Suspend uses this message's toId as the sender of the suspend notice.
		/// </summary>
		public ServerMessage LastMessage { get; private set; }

		public event EventHandler<EventArgs> onConnected;

		public event EventHandler<EventArgs> onConnecting;

		public event EventHandler<ConnectionDisconnectedEventArgs> onDisconnected;

		public event EventHandler<ErrorEventArgs> onError;

		public event EventHandler<ConnectionExceptionEventArgs> onException;

		public ConnectionStatus Status
		{
			get { return _status; }
		}

		public ConnectionHandler()
		{
			_platformInfo = new PlatformInfo();
			_webSocketFuncFactory = serverUriString => new WebSocket4NetWebSocket(serverUriString, "ts-automation-protocol");
		}

		/// <summary>
		/// Takes the platform info and the socket factory from the caller instead of building them.
		/// </summary>
		public ConnectionHandler(IPlatformInfo platformInfo, Func<string, IWebSocket> webSocketFuncFactory)
		{
			_platformInfo = platformInfo;
			_webSocketFuncFactory = webSocketFuncFactory;
		}

		private void _webSocketConnection_Opened(object sender, EventArgs e)
		{
		}

		private void _webSocketConnection_Error(object sender, IWebSocketEventArgs e)
		{
			var str = "Unexpected connection error.";
			var exceptionEventArgs = e as WebSocketErrorEventArgs;
			if (exceptionEventArgs.Exception != null)
			{
				var exception = exceptionEventArgs.Exception as SocketException;

				str = exception != null ? exception.Message : exceptionEventArgs.Exception.Message;
			}
			else
			{
				str = str + " " + exceptionEventArgs.Exception;
			}
		}

		private void _webSocketConnection_Closed(object sender, EventArgs e)
		{
			// A close while still Connecting sets FailedToConnect, because the handshake never
			// completed.
			OnDisconnection(DisconnectionReason.WebsocketUnexpectedlyClosed, Status == ConnectionStatus.Connecting);
		}

		private void _webSocketConnection_Closed_ClientTriggered(object sender, EventArgs e)
		{
			OnDisconnection(DisconnectionReason.ClientCalledDisconnect);
		}

		private void _webSocketConnection_Closed_ClientSuspended(object sender, EventArgs e)
		{
			OnDisconnection(DisconnectionReason.ClientCalledSuspend);
		}

		private void _webSocketConnection_MessageReceived(object sender, IWebSocketEventArgs e)
		{
			var eventArgs = e as WebSocketMessageReceivedEventArgs;
			var message = MessageFactory.Create(eventArgs.Message);
			if (message != null)
			{
				// Recorded before handling, so it is kept even when handling throws.
				LastMessage = message;
				try
				{
					_stateMachine.HandleMessage(message);
				}
				catch (Exception ex)
				{
					// Exceptions from the state machine go to onException instead of propagating
					// into the socket's event.
					OnException(ex, message);
				}
			}
		}

		public void Suspend()
		{
			if (_webSocketConnection != null)
			{
				// Without a previous message there is no id to send from, so only the close
				// happens.
				if (LastMessage != null)
				{
					var rm = new ServerMessage();
					rm.id = Guid.NewGuid().ToString();
					rm.toId = "server";
					rm.fromId = LastMessage.toId.ToString();
					rm.data = new { state = "suspend" };
					var output = JsonConvert.SerializeObject(rm);
					_webSocketConnection.Send(output);
				}
				if (_webSocketConnection.CanClose)
				{
					// Swapping the Closed handlers makes the coming close report
					// ClientCalledSuspend.
					_webSocketConnection.Closed -= _webSocketConnection_Closed;
					_webSocketConnection.Closed -= _webSocketConnection_Closed_ClientTriggered;
					_webSocketConnection.Closed += _webSocketConnection_Closed_ClientSuspended;
					_webSocketConnection.Close();
				}
				else
				{
					// No socket can be closed, so the suspend is reported directly.
					OnDisconnection(DisconnectionReason.ClientCalledSuspend);
				}
			}
		}

		public void Connect(Uri serverUri)
		{
			// The existing connection is closed first; OnDisconnection then connects to the stored
			// URI, so the new connection starts only after the old one is gone.
			if (Status != ConnectionStatus.Disconnected)
			{
				_reconnectUri = serverUri;
				Disconnect();
			}
			else
			{
				TryConnect(serverUri);
			}
		}

		private void TryConnect(Uri serverUri)
		{
			var nameAndPort = serverUri.Scheme + Uri.SchemeDelimiter + serverUri.Host + ":" + serverUri.Port;


			// Any previous socket is closed and disposed before it is replaced.
			DisposeWebSocket();

			_webSocketConnection = _webSocketFuncFactory.Invoke(nameAndPort);

			_webSocketConnection.Opened += _webSocketConnection_Opened;
			_webSocketConnection.MessageReceived += _webSocketConnection_MessageReceived;
			_webSocketConnection.Error += _webSocketConnection_Error;
			_webSocketConnection.Closed += _webSocketConnection_Closed;

			// we need to tell the stateMachine where it is in its handshake
			var resumeId = Guid.Empty;
			var respondToMessageId = Guid.Empty;
			var senderId = Guid.Empty;
			var wasCrash = false;

			var queryVariables = GetQueryParamsFromUri(serverUri);
			// Missing or unparsable values leave the defaults, Guid.Empty for the ids and false
			// for crash, since TryParse writes the default on failure.
			if (queryVariables.ContainsKey("resumeId"))
			{
				Guid.TryParse(queryVariables["resumeId"], out resumeId);
			}
			if (queryVariables.ContainsKey("messageId"))
			{
				Guid.TryParse(queryVariables["messageId"], out respondToMessageId);
			}
			if (queryVariables.ContainsKey("senderId"))
			{
				Guid.TryParse(queryVariables["senderId"], out senderId);
			}
			if (queryVariables.ContainsKey("crash"))
			{
				bool.TryParse(queryVariables["crash"], out wasCrash);
			}

			var options = new ConnectionStateMachineOptions { RespondToMessageId = respondToMessageId, SenderId = senderId, ResumeId = resumeId, WasCrash = wasCrash };
			// A new state machine is built for each attempt; OnDisconnection detaches and ends the
			// previous one.
			_stateMachine = new ConnectionStateMachine(this, _platformInfo, options);
			_stateMachine.onConnected += OnConnected;
			_stateMachine.onHandshakeError += _stateMachine_onHandshakeError;
			
			// Status becomes Connecting before Start and Open, so Send already accepts messages
			// during the handshake.
			OnConnecting();
			_stateMachine.Start();
			_webSocketConnection.Open();
		}

		public void Send(ResponseMessage message)
		{
			// In any other status the message is dropped without error.
			if (Status == ConnectionStatus.Connected || Status == ConnectionStatus.Connecting)
			{
				_webSocketConnection.Send(JsonConvert.SerializeObject(message));
			}
		}

		public void Disconnect()
		{
			// Clearing any recorded handshake error makes a client-requested disconnect raise
			// onDisconnected only, not onError.
			handshakeError = null;

			if (_status == ConnectionStatus.Disconnected)
			{
				DisposeWebSocket();
			}
			else if (_webSocketConnection != null && _webSocketConnection.CanClose)
			{
				// The close will now report ClientCalledDisconnect instead of an unexpected close.
				_webSocketConnection.Closed -= _webSocketConnection_Closed;
				_webSocketConnection.Closed += _webSocketConnection_Closed_ClientTriggered;
				_webSocketConnection.Close();
			}
			else
			{
				OnDisconnection(DisconnectionReason.ClientCalledDisconnect);
			}
		}

		private Dictionary<string, string> GetQueryParamsFromUri(Uri uri)
		{
			// Each match is a name=value pair after ? or &, with the value ending at &, = or #;
			// for ?resumeId=abc&crash=true this gives resumeId to abc and crash to true. A
			// repeated name makes ToDictionary throw.
			var regex = new Regex(@"[\?&](([^&=]+)=([^&=#]*))", RegexOptions.Compiled);
			MatchCollection matchCollection = regex.Matches(uri.ToString());

			return matchCollection.Cast<Match>().ToDictionary(m => m.Groups[2].Value, m => m.Groups[3].Value);
		}

		private void DisposeWebSocket()
		{
			if (_webSocketConnection != null)
			{
				// These handlers are removed before Close, so this close does not report an
				// unexpected close or a client disconnect.
				_webSocketConnection.Closed -= _webSocketConnection_Closed;
				_webSocketConnection.Closed -= _webSocketConnection_Closed_ClientTriggered;
				_webSocketConnection.Close();
				_webSocketConnection.Dispose();
			}
		}

		internal void OnDisconnection(DisconnectionReason reason, bool connectionFailure = false)
		{
			var prevState = this._status;
			
			this._status = ConnectionStatus.Disconnected;
			
			DisposeWebSocket();

			// Events are raised only when leaving a non-Disconnected status, so repeated calls
			// report once.
			if (prevState != ConnectionStatus.Disconnected)
			{
				if (handshakeError == null)
				{
					Utilities.SafeEventCall<ConnectionDisconnectedEventArgs>(onDisconnected, this, new ConnectionDisconnectedEventArgs
					{
						Reason = reason,
						FailedToConnect = connectionFailure
					});
				}
				else
				{
					// Handshake failure kinds map one to one to error types, with anything
					// unrecognised becoming HandshakeUnknownError; onError is then followed by
					// onDisconnected with FailedToConnect false.
					ErrorType errorType = ErrorType.HandshakeUnknownError;
					
					switch (handshakeError.Error)
					{

						case HandshakeError.ProtocolMismatch:
							errorType = ErrorType.HandshakeProtocolMismatch;
							break;
						case HandshakeError.SharedKeyInvalid:
							errorType = ErrorType.HandshakeSharedKeyInvalid;
							break;
						case HandshakeError.MaxClientsReached:
							errorType = ErrorType.HandshakeMaxClientsReached;
							break;
						case HandshakeError.UnknownError:
						default:
							errorType = ErrorType.HandshakeUnknownError;
							break;
					}
					
					Utilities.SafeEventCall<ErrorEventArgs>(onError, this, new ErrorEventArgs
					{
						Error = errorType,
						Description = handshakeError.Description
					});
					Utilities.SafeEventCall<ConnectionDisconnectedEventArgs>(onDisconnected, this, new ConnectionDisconnectedEventArgs
					{
						Reason = reason,
						FailedToConnect = false
					});
				}
			}

			handshakeError = null;

			if (_stateMachine != null)
			{
				// Detaching before End keeps a late success signal from the old state machine from
				// marking this handler Connected.
				_stateMachine.onConnected -= OnConnected;
				_stateMachine.onHandshakeError -= _stateMachine_onHandshakeError;
				_stateMachine.End();
			}
			
			if (_reconnectUri != null)
			{
				var uri = new Uri(_reconnectUri.ToString());
				// Clearing the pending URI before TryConnect makes the reconnect happen once per
				// Connect call.
				_reconnectUri = null;
				TryConnect(uri);
			}
		}

		/// <summary>
		/// Subscribed to the state machine's success signal in TryConnect.
		/// </summary>
		internal void OnConnected(object sender, EventArgs e)
		{
			this._status = ConnectionStatus.Connected;
			
			Utilities.SafeEventCall<EventArgs>(onConnected, this, new EventArgs());
		}

		internal void OnConnecting()
		{
			this._status = ConnectionStatus.Connecting;
			
			Utilities.SafeEventCall<EventArgs>(onConnecting, this, new EventArgs());
		}

		private void _stateMachine_onHandshakeError(object sender, HandshakeErrorEventArgs e)
		{
			// Only recorded here; it is reported when the connection is torn down.
			handshakeError = e;
		}

		internal void OnException(Exception ex, ServerMessage msg)
		{
			var e = new ConnectionExceptionEventArgs { Exception = ex, LastMessage = msg };

			Utilities.SafeEventCall(onException, this, e);
		}
	}
}
