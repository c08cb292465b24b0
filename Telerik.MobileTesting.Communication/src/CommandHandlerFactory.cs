/*
 * Holds one process-wide table from command names to functions that build handlers, and turns each
 * incoming command message into a handler. Callers register a function per name; Create looks up
 * the message's command and calls that function with the message.
 */
using System;
using System.Collections.Generic;
using Telerik.MobileTesting.Communication.CommandHandlers;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
	public class CommandHandlerFactory
	{
		/// <summary>
		/// Lazy builds the single instance on the first read of Instance.
		/// </summary>
		private static readonly Lazy<CommandHandlerFactory> _instance =
			new Lazy<CommandHandlerFactory>(() => new CommandHandlerFactory());
		
		private Dictionary<string, Func<CommandMessage, ICommandHandler>> _commandHandlerMapping;

		public static CommandHandlerFactory Instance
		{
			get { return _instance.Value; }
		}
		
		private CommandHandlerFactory()
		{
			_commandHandlerMapping = new Dictionary<string, Func<CommandMessage, ICommandHandler>>();
		}

		public void AddCommandHandler(string command, Func<CommandMessage, ICommandHandler> func)
		{
			// Dictionary.Add throws if a name is registered twice, so each name maps to exactly
			// one function.
			_commandHandlerMapping.Add(command, func);
		}

		public ICommandHandler Create(CommandMessage message)
		{
			if (message.Command != null && _commandHandlerMapping.ContainsKey(message.Command))
			{
				return _commandHandlerMapping[message.Command].Invoke(message);
			}

			// Unregistered commands, including an empty or missing one, get a handler that answers
			// with a failure.
			return new CommandNotSupportedHandler();
		}
	}
}
