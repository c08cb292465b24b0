// Stand-in for Windows.System.Launcher of the Windows Phone runtime. The app that a URI would
// start is not there: the URI is printed and nothing is launched.
using System;
using System.Threading.Tasks;

namespace Windows.System
{
	public static class Launcher
	{
		public static Task<bool> LaunchUriAsync(Uri uri)
		{
			Console.WriteLine("Launching " + uri);
			return Task.FromResult(false);
		}
	}
}
