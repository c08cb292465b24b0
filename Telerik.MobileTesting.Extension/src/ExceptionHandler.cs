using System;
using Telerik.MobileTesting.Communication;
using Telerik.MobileTesting.Communication.Messages;
using Telerik.MobileTesting.Extension.Utilities;

namespace Telerik.MobileTesting.Extension
{
    /// <summary>
    /// Singleton that provides exception handling for exceptions from a command handler.
    /// </summary>
    public sealed class ExceptionHandler
    {
        private static readonly ExceptionHandler _instance = new ExceptionHandler();
        /// <summary>
        /// Stays null until RegisterConnectionService is called, and then suspending is skipped.
        /// </summary>
        private IConnectionService _connectionService;

        private ExceptionHandler()
        {
        }

        /// <summary>
        /// Gets the singleton instance of the ExceptionHandler
        /// </summary>
        public static ExceptionHandler Instance {
            get { return _instance; }
        }

        /// <summary>
        /// Registers target connection service with the handler.
        /// </summary>
        /// <param name="connectionService"></param>
        public void RegisterConnectionService(IConnectionService connectionService)
        {
            // A later registration replaces the earlier one, so only the latest service is
            // suspended.
            _connectionService = connectionService;
        }

        /// <summary>
        /// Handle an exception in the extension lib.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="lastMessage"></param>
        public void HandleException(Exception ex, ServerMessage lastMessage)
        {
            // The connection is suspended before the relaunch so that no further commands arrive
            // in the meantime.
            if (_connectionService != null)
            {
                _connectionService.Suspend();
            }

            // The agent is relaunched from the failing message with the error flag set, which is
            // the recovery path for a failed command.
            LaunchUtility.LaunchExecutionAgentFromMessage(lastMessage, true);
        }
    }
}
