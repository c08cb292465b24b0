/*
 * Answers every message with a cannot-handle-commands failure saying it is not connected, and
 * never changes state; only Start moves the machine out of it.
 */
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication.ConnectionStates
{
    public class NotConnectedState : BaseConnectionState
    {
        public NotConnectedState(ConnectionStateMachine stateMachine, IConnectionService connectionService) : base(stateMachine, connectionService) { }

        public override void HandleMessage(ServerMessage message)
        {
            _connectionService.Send(message.CreateFailureCannotHandleCommands("not connected"));
        }
    }
}
