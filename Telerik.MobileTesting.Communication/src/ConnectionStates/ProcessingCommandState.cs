/*
 * Rejects any message that arrives while a command runs with a cannot-handle-commands failure; the
 * continuation in AwaitingCommandState, not this class, moves back to waiting.
 */
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication.ConnectionStates
{
    public class ProcessingCommandState : BaseConnectionState
    {
        public ProcessingCommandState(ConnectionStateMachine stateMachine, IConnectionService connectionService) : base(stateMachine, connectionService) { }

        public override void HandleMessage(ServerMessage message)
        {
            _connectionService.Send(message.CreateFailureCannotHandleCommands("executing automation step"));
        }
    }
}
