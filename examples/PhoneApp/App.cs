/*
 * Example app: makes one frame the visual root and gives that frame to the testing extension.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Telerik.MobileTesting.Extension;

namespace PhoneApp
{
	public class App : Application
	{
		public PhoneApplicationFrame RootFrame { get; private set; }

		public App()
		{
			RootFrame = new PhoneApplicationFrame();
			RootVisual = RootFrame;
			MobileTestingExtension.Instance.Init(RootFrame);
		}
	}
}
