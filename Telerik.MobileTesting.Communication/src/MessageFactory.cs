/*
 * Turns a raw JSON string from the server into a typed message by deserializing it as a
 * ServerMessage and then checking data.handshake, data.cmd and data.error in that order. The first
 * field that is set decides the wrapper subclass. Any exception, an unknown handshake value, or a
 * message with none of these fields gives null, so callers must check the result.
 */
using Newtonsoft.Json;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
    public static class MessageFactory
    {
        public static ServerMessage Create(string message)
        {
            try
            {
                var serverMessage = JsonConvert.DeserializeObject<ServerMessage>(message);
                
                // Handshake Messages
                if (serverMessage.data.handshake != null)
                {
                    // A handshake value that is not a string becomes null here, falls to the
                    // default case, and so makes the method return null.
                    string messageType = serverMessage.data.handshake.Value as string;
                    switch (messageType)
                    {
                        case "hs_get_client_info":
                            return new HandshakeGetClientInfoMessage(serverMessage);
                        case "hs_accepted":
                            return new HandshakeAcceptedMessage(serverMessage);
                        default:
                            break;
                    }
                }
                else if (serverMessage.data.cmd != null)
                {
                    return new CommandMessage(serverMessage);
                }
                else if (serverMessage.data.error != null)
                {
                    return new ErrorMessage(serverMessage);
                }
            }
            catch (System.Exception)
            {
                // do nothing 
            }

            return null;
        }
    }
}
