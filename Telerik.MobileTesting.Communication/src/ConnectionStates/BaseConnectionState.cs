/*
 * Holds the machine and the connection service that every concrete state uses to move itself on
 * and to send replies; subclasses supply only HandleMessage.
 */
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication.ConnectionStates
{
    public abstract class BaseConnectionState : IConnectionState
    {
        protected ConnectionStateMachine _stateMachine;
        protected IConnectionService _connectionService;

        public abstract void HandleMessage(ServerMessage message);

        public BaseConnectionState(ConnectionStateMachine stateMachine, IConnectionService connectionService)
        {
            _stateMachine = stateMachine;
            _connectionService = connectionService;
        }
    }
}
