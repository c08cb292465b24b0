/*
 * Answers an unhandled command with an already-completed task holding a failure response, worded
 * one way when the command is null, empty or whitespace and another way otherwise.
 */
using System;
using System.Threading.Tasks;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication.CommandHandlers
{
	public class CommandNotSupportedHandler : ICommandHandler
	{
		public Task<ResponseMessage> ExecuteCommand(CommandMessage message)
		{
			var tcs = new TaskCompletionSource<ResponseMessage>();

			if (String.IsNullOrWhiteSpace(message.Command))
			{
				tcs.SetResult(message.CreateFailureCommandMissing());
			}
			else
			{
				tcs.SetResult(message.CreateFailureBadCommand());
			}

			return tcs.Task;
		}
	}
}
