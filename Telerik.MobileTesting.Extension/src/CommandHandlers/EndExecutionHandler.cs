using System.Threading.Tasks;
using Telerik.MobileTesting.Communication;
using Telerik.MobileTesting.Communication.Messages;
using Telerik.MobileTesting.Extension.Utilities;

namespace Telerik.MobileTesting.Extension.CommandHandlers
{
    /// <summary>
    /// Provides handling for command messages serves as
    /// an exit gate from the test execution agent.
    /// </summary>
    public class EndExecutionHandler : ICommandHandler
    {
        public Task<ResponseMessage> ExecuteCommand(CommandMessage message)
        {
            // Relaunches the execution agent without the error flag.
            LaunchUtility.LaunchExecutionAgentFromMessage(message, false);
            // This task never completes, so no response is sent for this command.
            return new TaskCompletionSource<ResponseMessage>().Task;
        }
    }
}
