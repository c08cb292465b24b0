/*
 * Runs the client side of a connection through a handshake and then a command loop. HandleMessage
 * passes each server message to the current state object, and that state calls Transition<T> to
 * move on. The allowed moves are the keys of a table of StateTransition pairs. Each key maps to a
 * factory that builds the next state from the shared connection service, platform info and
 * options. A requested move that is not in the table leaves the state unchanged. Start leaves
 * NotConnectedState, End resets to it, and handshake results are reported through onConnected and
 * onHandshakeError.
 */
using System;
using System.Collections.Generic;
using Telerik.MobileTesting.Communication.Common;
using Telerik.MobileTesting.Communication.ConnectionStates;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
    public class ConnectionStateMachineOptions
    {
        /// <summary>
        /// Passed to AwaitingHandshakeAcceptedState as its failureResponse flag, which picks the
        /// crash failure reply over the success reply.
        /// </summary>
        public bool WasCrash;
        /// <summary>
        /// Handed to ConnectingState, which includes it in the client-info response.
        /// </summary>
        public Guid ResumeId = default(Guid);
        public Guid SenderId = default(Guid);
        /// <summary>
        /// Addresses the reply that follows an accepted handshake, together with SenderId; if
        /// either one stays at default(Guid), no reply is sent.
        /// </summary>
        public Guid RespondToMessageId = default(Guid);
    }

    public class ConnectionStateMachine
    {
        public IConnectionState CurrentState { get; private set; }

        private IConnectionService _connectionService;
        private IPlatformInfo _platformInfo;

        /// <summary>
        /// Kept when the constructor receives null options, so the factories can read its fields
        /// without null checks.
        /// </summary>
        private ConnectionStateMachineOptions _options = new ConnectionStateMachineOptions();

        private Dictionary<StateTransition, Func<IConnectionState>> _transitions;

        public ConnectionStateMachine(IConnectionService connectionService, IPlatformInfo platformInfo, ConnectionStateMachineOptions options)
        {
            _platformInfo = platformInfo;
            _connectionService = connectionService;
            // Every machine starts here, so no message reaches the handshake states until Start is
            // called.
            CurrentState = new NotConnectedState(this, _connectionService);
            if (options != null)
            {
                _options = options;
            }

            // Each factory builds a new state object at transition time and reads _options only
            // then.
            this._transitions = new Dictionary<StateTransition, Func<IConnectionState>>()
            {
                { new StateTransition<NotConnectedState, ConnectingState>(), 
                    () => { return new ConnectingState(this, _connectionService, _platformInfo, _options.ResumeId); } },

                { new StateTransition<ConnectingState, AwaitingHandshakeAcceptedState>(), 
                    () => { return new AwaitingHandshakeAcceptedState(this, _connectionService, _options.RespondToMessageId, _options.SenderId , _options.WasCrash ); } },

                { new StateTransition<AwaitingHandshakeAcceptedState, AwaitingCommandState>(), 
                    () => { Utilities.SafeEventCall(onConnected, this, new EventArgs());
                            // onConnected is raised before Transition assigns CurrentState, so
                            // subscribers still see AwaitingHandshakeAcceptedState as the current
                            // state.
                            return new AwaitingCommandState(this, _connectionService); } },

                { new StateTransition<AwaitingCommandState, ProcessingCommandState>(),
                    () => {  return new ProcessingCommandState(this, _connectionService); } },

                { new StateTransition<ProcessingCommandState, AwaitingCommandState>(),
                    () => { return new AwaitingCommandState(this, _connectionService); } },

                { new StateTransition<AwaitingCommandState, NotConnectedState>(),
                    () => { return new NotConnectedState(this, _connectionService); } },
            };
        }

        /// <summary>
        /// Has an effect only from NotConnectedState, because that is the only table entry leading
        /// to ConnectingState; from any other state it does nothing.
        /// </summary>
        public void Start()
        {
            this.Transition<ConnectingState>();
        }

        /// <summary>
        /// Assigns the state directly and skips the table, so it works from any state.
        /// </summary>
        public void End()
        {
            CurrentState = new NotConnectedState(this, _connectionService);
        }

        public event EventHandler onConnected;
        public event EventHandler<HandshakeErrorEventArgs> onHandshakeError;

        public void ReportHandshakeError(HandshakeError error, string description)
        {
            Utilities.SafeEventCall(onHandshakeError, this, new HandshakeErrorEventArgs()
            {
                Error = error,
                Description = description
            });
        }

        public void HandleMessage(ServerMessage message)
        {
            CurrentState.HandleMessage(message);
        }

        public void Transition<T>() where T : IConnectionState
        {
            this.CurrentState = GetNext(typeof(T));
        }

        private IConnectionState GetNext(Type nextStateType)
        {
            // The generic arguments of this key do not matter, because equality compares only the
            // two stored types. A NotConnectedState current state with a ConnectingState target
            // therefore finds that table entry.
            var transition = new StateTransition<IConnectionState, IConnectionState>
                (this.CurrentState.GetType(), nextStateType);

            if (_transitions.ContainsKey(transition))
            {
                return _transitions[transition]();
            }

            // For a pair that is not in the table, such as ProcessingCommandState to
            // NotConnectedState, the current instance is returned, so Transition has no effect.
            return CurrentState;
        }
    }
}
