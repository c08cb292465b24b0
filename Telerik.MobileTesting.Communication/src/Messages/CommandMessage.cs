/*
 * Exposes a server message's command name and parameters from its dynamic data payload.
 */
namespace Telerik.MobileTesting.Communication.Messages
{
    public class CommandMessage : ServerMessage
    {
        public CommandMessage(ServerMessage message) : base(message) {}
        public string Command { get { return data.cmd; } }
        public dynamic Parameters { get { return data["params"]; } }

        public ResponseMessage CreateFailureBadCommand()
        {
            // Quotes the command name before the constant text, for example: 'tap' is not a
            // recognized automation command.
            return CreateFailureResponse(string.Format("'{0}' {1}", Command, MessageConstants.ErrorBadCommand));
        }
    }
}
