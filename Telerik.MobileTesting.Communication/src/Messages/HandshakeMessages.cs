/*
 * Typed wrappers for the two handshake messages from the server; the client-info request also
 * builds its own response, addressed back to the sender.
 */
using System;
using Windows.Storage;

namespace Telerik.MobileTesting.Communication.Messages
{
    public class HandshakeAcceptedMessage : ServerMessage
    {
        public HandshakeAcceptedMessage(ServerMessage message) : base(message) { }
    }

    public class HandshakeGetClientInfoMessage : ServerMessage
    {
        public HandshakeGetClientInfoMessage(ServerMessage message) : base(message) { }

        /// <summary>
        /// The response answers this message's id and swaps the addresses: it is sent from the id
        /// this message was sent to, and to the id it came from.
        /// </summary>
        public ClientInfoResponseMessage CreateResponse(IPlatformInfo platformInfo, Guid resumeId = default(Guid))
        {
            var clientInfoResponse = new ClientInfoResponseMessage(platformInfo, resumeId) { 
                responseToMessageId = id, 
                fromId = toId,
                toId = fromId };
            return clientInfoResponse;
        }

        /// <summary>
        /// Same addressing as the overload above, but it also carries the chosen protocol version
        /// string; ConnectingState uses this overload.
        /// </summary>
        public ClientInfoResponseMessage CreateResponse(string version, IPlatformInfo platformInfo, Guid resumeId = default(Guid))
        {
            var clientInfoResponse = new ClientInfoResponseMessage(version, platformInfo, resumeId) { 
                responseToMessageId = id, 
                fromId = toId,
                toId = fromId };

            return clientInfoResponse;
        }
    }
}
