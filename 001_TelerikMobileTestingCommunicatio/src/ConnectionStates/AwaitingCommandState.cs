using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication.ConnectionStates
{
    public class AwaitingCommandState : BaseConnectionState
    {
        public AwaitingCommandState(ConnectionStateMachine stateMachine, IConnectionService connectionService) : base(stateMachine, connectionService) { }

        public override void HandleMessage(ServerMessage message)
        {
            // Switches state before running the command so messages arriving meanwhile get the
            // busy reply.
            _stateMachine.Transition<ProcessingCommandState>();

            var command = (message as CommandMessage);
            var commandHandler = CommandHandlerFactory.Instance.Create(command);
            // On completion returns to waiting for commands, then sends the result only if the
            // handler produced one.
            commandHandler.ExecuteCommand(command).ContinueWith(
                (responseMessageTask) =>
                {
                    _stateMachine.Transition<AwaitingCommandState>();
                    if (responseMessageTask.Result != null)
                    {
                        _connectionService.Send(responseMessageTask.Result);
                    }                    
                });
        }
    }
}
