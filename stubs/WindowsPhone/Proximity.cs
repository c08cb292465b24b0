// Stand-in for Windows.Networking.Proximity of the Windows Phone runtime.
using System;

namespace Windows.Networking.Proximity
{
	public static class PeerFinder
	{
		/// <summary>
		/// The device's name: here, the machine's.
		/// </summary>
		public static string DisplayName
		{
			get { return Environment.MachineName; }
		}
	}
}
