// Stand-in for Microsoft.Phone.Controls.WebBrowser of the Windows Phone runtime: its page and
// scripts run in AngleSharp with its JavaScript engine.
using System.Linq;
using System.Text.Json;
using System.Windows;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Js;

namespace Microsoft.Phone.Controls
{
	public class WebBrowser : FrameworkElement
	{
		private IDocument _document;

		public void NavigateToString(string html)
		{
			_document = BrowsingContext.New(Configuration.Default.WithJs()).OpenAsync(r => r.Content(html)).Result;
		}

		/// <summary>
		/// Calls the page's global function scriptName with the arguments and returns its result
		/// as a string; throws when the script throws.
		/// </summary>
		public object InvokeScript(string scriptName, params string[] args)
		{
			var call = scriptName + "(" + string.Join(",", args.Select(a => JsonSerializer.Serialize(a))) + ")";
			var result = _document.ExecuteScript(call);
			return result == null ? null : result.ToString();
		}
	}
}
