/*
 * Callbacks the connection state machine uses to send responses and to suspend.
 */
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
	public interface IConnectionService
	{
		void Send(ResponseMessage message);

		void Suspend();
	}
}
