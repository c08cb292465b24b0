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

            // A message that is not a command carries no command name, so it gets the
            // command-missing reply.
            var command = (message as CommandMessage) ?? new CommandMessage(message);
            var commandHandler = CommandHandlerFactory.Instance.Create(command);
            // On completion returns to waiting for commands, then sends the result only if the
            // handler produced one; a faulted handler is answered with its error.
            commandHandler.ExecuteCommand(command).ContinueWith(
                (responseMessageTask) =>
                {
                    _stateMachine.Transition<AwaitingCommandState>();
                    if (responseMessageTask.IsFaulted)
                    {
                        _connectionService.Send(command.CreateFailureResponse(responseMessageTask.Exception.GetBaseException().Message));
                    }
                    else if (responseMessageTask.Result != null)
                    {
                        _connectionService.Send(responseMessageTask.Result);
                    }                    
                });
        }
    }
}
