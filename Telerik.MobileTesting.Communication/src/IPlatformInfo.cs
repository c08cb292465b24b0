/*
 * Describes the device in the handshake's client info under data.platformInfo, e.g. platformKey
 * "wp8".
 */
using Telerik.MobileTesting.Communication.Messages;

namespace Telerik.MobileTesting.Communication
{
	public interface IPlatformInfo
	{
		string platformKey { get; }

		string name { get; }

		string platform { get; }

		string system { get; }

		string systemVersion { get; }

		Browser browser { get; }
	}
}
