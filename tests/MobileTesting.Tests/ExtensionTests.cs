/*
 * LaunchedApp starts the example app once for the whole test class. It navigates the frame to a
 * protocol launch URI that names a loopback server, answers the handshake, and captures console
 * output so that apps the extension launches, printed as "Launching <uri>", can be checked.
 * ExtensionTests share that one app and connection and run in declaration order through
 * DeclarationOrderer, because the last two tests end the connection. Most tests send
 * wp8.automateWeb commands, which run web commands in a browser on the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoneApp;
using Telerik.MobileTesting.Extension.CommandParameters;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// CommandHandlerFactory, the app and the console are process-wide: one test class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileTesting.Tests
{
	/// <summary>
	/// The example app, started once by a test launch to a loopback server, as on the phone where
	/// every launch is a new process.
	/// </summary>
	public sealed class LaunchedApp : IDisposable
	{
		private readonly StringWriter _console = new StringWriter();

		public App App { get; } = new App();
		public TestServer Server { get; } = new TestServer();
		public JObject ClientInfo { get; }

		public LaunchedApp()
		{
			// Synchronized because the UI thread writes to the console too; Launched searches this
			// text.
			Console.SetOut(TextWriter.Synchronized(_console));
			// The inner launch URI is escaped into a single query value, so its own ? and = stay
			// inside that value.
			var launch = "/Protocol?encodedLaunchUri=" + Uri.EscapeDataString("TelerikMobileTesting:?wsserver=" + Server.Uri);
			// Navigation runs on the UI thread, as every change to the tree does here.
			Deployment.Current.Dispatcher.BeginInvoke(() => App.RootFrame.Navigate(new Uri(launch, UriKind.Relative)));
			Server.SendData("{\"handshake\":\"hs_get_client_info\"}");
			ClientInfo = Server.Receive();
			Server.SendData("{\"handshake\":\"hs_accepted\"}");
		}

		public string Launched(string part)
		{
			// Polls at most 100 times at 100 ms, about ten seconds, then returns the last matching
			// output line, or null when no line matches.
			for (var i = 0; i < 100 && !_console.ToString().Contains(part); i++)
			{
				Thread.Sleep(100);
			}
			return _console.ToString().Split('\n').LastOrDefault(l => l.Contains(part));
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}

	public class DeclarationOrderer : ITestCaseOrderer
	{
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
		{
			// Sorted by metadata token, which the class comment relies on to give the order the
			// tests are written in.
			return testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
		}
	}

	/// <summary>
	/// In the order they are written: the tests that end the connection come last.
	/// </summary>
	[TestCaseOrderer("MobileTesting.Tests.DeclarationOrderer", "MobileTesting.Tests")]
	public class ExtensionTests : IClassFixture<LaunchedApp>
	{
		private readonly LaunchedApp _app;

		public ExtensionTests(LaunchedApp app)
		{
			_app = app;
		}

		[Fact]
		public void TestLaunchLoadsTheStartPageAndConnects()
		{
			Assert.IsType<MainPage>(_app.App.RootFrame.Content);
			Assert.Equal("wp8", (string)_app.ClientInfo["data"]["platformInfo"]["platformKey"]);

			// A command without params is refused as improperly formed.
			_app.Server.SendData("{\"cmd\":\"wp8.automateWeb\"}");
			Assert.Equal("automateWeb command was improperly formed.", _app.Server.ReceiveReason());
		}

		private JToken AutomateWeb(string webCommand, string query = "null")
		{
			// query selects the native browser, and webCommand is what runs in that browser's
			// page; a null query still reaches the start page's browser.
			_app.Server.SendData("{\"cmd\":\"wp8.automateWeb\",\"params\":{\"query\":" + query + ",\"webCommand\":" + webCommand + "}}");
			return _app.Server.Receive()["data"];
		}

		private const string Greeting = "{\"properties\":[{\"Key\":\"id\",\"Value\":\"greeting\"}]}";

		[Fact]
		public void AutomateWebRunsWebCommandsInThePage()
		{
			// Sets the field to Ann and then clicks Greet, so the greeting reads "Hello, Ann!".
			AutomateWeb("{\"cmd\":\"setProperty\",\"params\":{\"query\":{\"class\":\"input\"},\"name\":\"value\",\"value\":\"Ann\"}}");
			Assert.Equal(100, (int)AutomateWeb("{\"cmd\":\"click\",\"params\":{\"query\":{\"class\":\"button\"}}}")["result"]["code"]);

			var result = AutomateWeb("{\"cmd\":\"getProperty\",\"params\":{\"query\":" + Greeting + ",\"name\":\"textContent\"}}");
			Assert.Equal("Hello, Ann!", (string)result["value"]);
		}

		[Fact]
		public void AutomateWebFailures()
		{
			// The page has no select element.
			var missing = AutomateWeb("{\"cmd\":\"click\",\"params\":{\"query\":{\"class\":\"select\"}}}");
			Assert.Equal("Element not found.", (string)missing["result"]["reason"]);

			var unknown = AutomateWeb("{\"cmd\":\"scroll\"}");
			// An unknown web command gets code 200, like other failures.
			Assert.Equal(200, (int)unknown["result"]["code"]);
			Assert.Equal("'scroll' is not a recognized web command.", (string)unknown["result"]["reason"]);
		}

		[Fact]
		public void NativeQueryPicksTheWebBrowserByName()
		{
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				// Built on the UI thread, like every change to the tree.
				var second = new WebBrowser { Name = "Second" };
				second.NavigateToString("<p id='greeting'>second page</p>");
				((System.Windows.Controls.Grid)((MainPage)_app.App.RootFrame.Content).Content).Children.Add(second);
			});

			// A native query by Name selects the second browser, so its own greeting paragraph
			// answers.
			var result = AutomateWeb("{\"cmd\":\"getProperty\",\"params\":{\"query\":" + Greeting + ",\"name\":\"textContent\"}}", "[{\"properties\":[{\"Key\":\"Name\",\"Value\":\"Second\"}]}]");
			Assert.Equal("second page", (string)result["value"]);
		}

		[Fact]
		public async Task QueryChainSearchesInsideThePreviousMatch()
		{
			var found = new TaskCompletionSource<string>();
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				var inner = new System.Windows.Controls.Grid { Name = "Inner" };
				inner.Children.Add(new WebBrowser { Name = "Third" });
				((System.Windows.Controls.Grid)((MainPage)_app.App.RootFrame.Content).Content).Children.Add(inner);
				// A two-step query: the element named Inner, then an element of the WebBrowser
				// class inside it, so Third is found and not a browser outside Inner.
				var parameters = JsonConvert.DeserializeObject<AutomateWebParameters>("{\"query\":[{\"properties\":[{\"Key\":\"Name\",\"Value\":\"Inner\"}]},{\"class\":\"" + typeof(WebBrowser).FullName + "\"}]}");
				// Runs the query on the UI thread and passes the name back through the completion
				// source.
				found.SetResult((parameters.query.Run() as WebBrowser)?.Name);
			});
			Assert.Equal("Third", await found.Task.WaitAsync(TimeSpan.FromSeconds(15)));
		}

		[Fact]
		public void EndExecutionSuspendsAndHandsBack()
		{
			// endExecution makes the app send suspend, then launch the agent URI with the suspend
			// message's fromId as resumeId, this command's id and crash=False.
			var id = _app.Server.SendData("{\"cmd\":\"coreApi.endExecution\"}");
			var suspend = _app.Server.Receive();
			Assert.Equal("suspend", (string)suspend["data"]["state"]);

			var launched = _app.Launched("messageId=" + id);
			Assert.Contains("telerikexecutionagent:?resumeId=" + suspend["fromId"] + "&messageId=" + id + "&senderId=", launched);
			Assert.EndsWith("&crash=False", launched.Trim());
		}

		[Fact]
		public void UnhandledExceptionHandsBackAsACrash()
		{
			// An exception thrown on the UI thread makes the app launch the hand-back URI with
			// crash=True.
			Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException(); });
			Assert.NotNull(_app.Launched("crash=True"));
		}
	}
}
