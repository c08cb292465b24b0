/*
 * Runs the built console program under script, which gives it a terminal, against a TestServer on
 * port 8080. It checks that each message the server sends is printed, in order, and that the
 * program exits once a key is pressed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MobileTesting.Tests
{
	public class ConsoleProgramTests
	{
		[Fact]
		public void PrintsEachMessageTheServiceSends()
		{
			// Swaps the tests part of the test's output path, e.g.
			// /src/tests/MobileTesting.Tests/bin/Debug/ gives
			// /src/ConsoleApplication1/bin/Debug/ConsoleApplication1.dll.
			var program = AppContext.BaseDirectory.Replace(Path.Combine("tests", "MobileTesting.Tests"), "ConsoleApplication1") + "ConsoleApplication1.dll";
			using (var server = new TestServer(8080))
			{
				// Main waits on Console.ReadKey, which needs a terminal: script gives it one.
				var start = new ProcessStartInfo("script", "-qfec \"dotnet " + program + "\" /dev/null")
				{
					RedirectStandardInput = true,
					RedirectStandardOutput = true
				};
				using (var process = Process.Start(start))
				{
					server.Send("order 1");
					server.Send("order 2");
					var output = Task.Run(() =>
					{
						var text = "";
						int c;
						// Reads one character at a time until "order 2" has appeared or the output
						// ends.
						while (!text.Contains("order 2") && (c = process.StandardOutput.Read()) >= 0)
						{
							text += (char)c;
						}
						return text;
					});
					Assert.True(output.Wait(15000), "no output");
					// The terminal writes each newline as \r\n.
					Assert.Contains("order 1\r\norder 2", output.Result);

					// A single key ends the wait in Main.
					process.StandardInput.Write("x");
					process.StandardInput.Flush();
					Assert.True(process.WaitForExit(15000));
				}
			}
		}
	}
}
