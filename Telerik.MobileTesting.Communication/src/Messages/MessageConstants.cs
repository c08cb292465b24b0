/*
 * Shared constants for the message protocol: the server address, command and handshake type names,
 * status codes and error texts.
 */
namespace Telerik.MobileTesting.Communication.Messages
{
    class MessageConstants
    {
        internal const string ServerToId = "server";

        internal const string SuspendCommand = "suspend";

        internal const string HandshakeAccepted = "hs_accepted";
        internal const string HandshakeGetClientInfo = "hs_get_client_info";

        internal const string TSAutomationProtocol = "ts-automation-protocol";

        internal const int SuccessCode = 100;
        internal const int FailureCode = 200;
        /// <summary>
        /// Used as the reason in the success reply sent after a handshake is accepted.
        /// </summary>
        internal const string SuccessReason = "success";

        internal const string ErrorCommandMissing = "The received message did not contain a command.";
        /// <summary>
        /// Follows the quoted command name in CreateFailureBadCommand, which is why it begins in
        /// lower case.
        /// </summary>
        internal const string ErrorBadCommand = "is not a recognized automation command.";
    }
}
