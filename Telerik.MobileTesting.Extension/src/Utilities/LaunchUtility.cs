/*
 * Starts the execution agent app through its URI scheme, passing the message's ids and a crash
 * flag in the query string.
 */
using System;
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Extension.Utilities
{
  public class LaunchUtility
  {
    public static void LaunchExecutionAgentFromMessage(ServerMessage message, bool wasCrash = false)
    {
      if (message == null)
      {
        // An empty message stands in for null, so the URI is still built, carrying whatever values
        // a new ServerMessage has.
        message = new ServerMessage();
      }

      var uri = new Uri(string.Format("telerikexecutionagent:?resumeId={0}&messageId={1}&senderId={2}&crash={3}",
                                      message.toId,
                                      message.id,
                                      message.fromId,
                                      wasCrash));
      // The launch is not awaited, so this method returns before the agent starts.
      Windows.System.Launcher.LaunchUriAsync(uri);
    }
  }
}
