using System.Threading.Tasks;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
	/// <summary>
	/// Runs one automation command; a null result sends no response.
	/// </summary>
	public interface ICommandHandler
	{
		Task<ResponseMessage> ExecuteCommand(CommandMessage message);
	}
}
