using System;
using System.Windows;

namespace PhoneApp
{
	/// <summary>
	/// Starts the app as the phone does: the frame navigates on the UI thread to the launch URI
	/// (a plain start by default). Runs until standard input ends.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var app = new App();
			var launchUri = new Uri(args.Length > 0 ? args[0] : "/MainPage.xaml", UriKind.Relative);
			Deployment.Current.Dispatcher.BeginInvoke(() => app.RootFrame.Navigate(launchUri));
			Console.In.ReadToEnd();
		}
	}
}
