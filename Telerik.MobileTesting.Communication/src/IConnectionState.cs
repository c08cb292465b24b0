/*
 * One state of a connection, which handles each parsed server message.
 */
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
	public interface IConnectionState
	{
		void HandleMessage(ServerMessage message);
	}
}
