/*
 * Handles the first handshake step. When the server asks for client info, it moves to
 * AwaitingHandshakeAcceptedState and answers with a chosen protocol version, the platform info and
 * the resume id. Any other message gets a failure reply, and the state stays the same.
 */
using System;
using Telerik.MobileTesting.Communication.Messages;
using Telerik.MobileTesting.Communication.Common;

namespace Telerik.MobileTesting.Communication.ConnectionStates
{
    public class ConnectingState : BaseConnectionState
    {
        private const int MT_PROTOCOL_VERSION_MIN = 2;
        /// <summary>
        /// The upper bound is the MinorRevision of the executing assembly's version, so changing
        /// that version changes the highest protocol the client offers.
        /// </summary>
        private int MT_PROTOCOL_VERSION_MAX = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.MinorRevision;

        private Guid _resumeId;
        private IPlatformInfo _platformInfo;

        public ConnectingState(ConnectionStateMachine stateMachine, IConnectionService connectionService, IPlatformInfo platformInfo, Guid resumeId = default(Guid)) : base(stateMachine, connectionService)
        {
            _platformInfo = platformInfo;
            _resumeId = resumeId;
        }

        public override void HandleMessage(ServerMessage message)
        {
            if (message is HandshakeGetClientInfoMessage)
            {
                // The state moves on before the response is sent, so the server's answer to it
                // finds AwaitingHandshakeAcceptedState already in place.
                _stateMachine.Transition<AwaitingHandshakeAcceptedState>();

                var getClientInfoMessage = (message as HandshakeGetClientInfoMessage);

                // Suppose the maximum were 5. A server version of 3 gives 3. A server version of 1
                // or 9 gives 5, because an out-of-range version falls back to the maximum rather
                // than the minimum. No serverVersion at all gives 2.
                int protocolVersion = MT_PROTOCOL_VERSION_MAX;
                if (message.data["serverVersion"] != null)
                {
                    var serverProtocolVersion = Convert.ToInt32(message.data.serverVersion.Value);
                    if(serverProtocolVersion >= MT_PROTOCOL_VERSION_MIN && serverProtocolVersion <= MT_PROTOCOL_VERSION_MAX )
                    {
                        protocolVersion = serverProtocolVersion;
                    }
                    else
                    {
                        protocolVersion = MT_PROTOCOL_VERSION_MAX;
                    }
                }
                else
                {
                    // server is on 1.x
                    protocolVersion = MT_PROTOCOL_VERSION_MIN;
                }

                ClientInfoResponseMessage response = getClientInfoMessage.CreateResponse(protocolVersion.ToString(), _platformInfo, _resumeId);

                _connectionService.Send(response);
            }
            else
            {
                _connectionService.Send(message.CreateFailureResponse("Expecting handshake message."));
            }
        }
    }
}
