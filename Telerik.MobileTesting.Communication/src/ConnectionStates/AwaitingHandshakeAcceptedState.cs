/*
 * Waits for the server's verdict on the handshake. An accepted message moves the machine to
 * AwaitingCommandState. If both a request id and a sender id were supplied, it then replies to
 * that earlier request with either success or a crash failure. An error message is turned into a
 * HandshakeError and raised through ReportHandshakeError. Any other message is ignored.
 */
using Telerik.MobileTesting.Communication.Common;
using Telerik.MobileTesting.Communication.Messages;
using System;

namespace Telerik.MobileTesting.Communication.ConnectionStates
{
    public class AwaitingHandshakeAcceptedState : BaseConnectionState
    {
        private Guid _respondToMessageId;
        private Guid _senderId;
        /// <summary>
        /// When true, the "Application crashed." failure is sent instead of the success reply; the
        /// value comes from the options' WasCrash.
        /// </summary>
        private bool _failureResponse;

        public AwaitingHandshakeAcceptedState(ConnectionStateMachine stateMachine, IConnectionService connectionService, 
            Guid respondToMessageId = default(Guid), Guid senderId = default(Guid), bool failureResponse = false) : base(stateMachine, connectionService)
        {
            _respondToMessageId = respondToMessageId;
            _senderId = senderId;
            _failureResponse = failureResponse;
        }

        public override void HandleMessage(ServerMessage message)
        {
            var handshakeAcceptedMessage = message as HandshakeAcceptedMessage;
            if (handshakeAcceptedMessage != null)
            {
                // The transition comes first, so onConnected handlers run before the reply below
                // is sent.
                _stateMachine.Transition<AwaitingCommandState>();

                if (_respondToMessageId != default(Guid) && _senderId != default(Guid))
                {
                    var response = _failureResponse ? message.CreateFailureResponse("Application crashed.") : message.CreateSuccessResponse(MessageConstants.SuccessReason);
                    // The reply is built from the accepted message, then addressed to the stored
                    // request id and sender.
                    response.responseToMessageId = _respondToMessageId.ToString();
                    response.toId = _senderId.ToString();
                    _connectionService.Send(response);
                }
            }            
            else
            {
                var errorMessage = message as ErrorMessage;
                if (errorMessage != null)
                {
                    // Codes 180, 151 and 152 map to their own HandshakeError values, and any other
                    // code becomes UnknownError; the server's description is passed on in every
                    // case. The state does not change, so a later accepted message can still
                    // complete the handshake.
                    switch (errorMessage.Code)
                    {
                        case 180:
                            _stateMachine.ReportHandshakeError(HandshakeError.ProtocolMismatch, errorMessage.Description);
                            break;
                        case 151:
                            _stateMachine.ReportHandshakeError(HandshakeError.SharedKeyInvalid, errorMessage.Description);
                            break;
                        case 152:
                            _stateMachine.ReportHandshakeError(HandshakeError.MaxClientsReached, errorMessage.Description);
                            break;
                        default:
                            _stateMachine.ReportHandshakeError(HandshakeError.UnknownError, errorMessage.Description);
                            break;
                    }
                }
            }
        }
    }
}
