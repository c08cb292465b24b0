/*
 * Start page of the example app: one browser named "Browser", in a grid, showing a name field, a
 * Greet button and an empty greeting paragraph.
 */
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace PhoneApp
{
	public class MainPage : PhoneApplicationPage
	{
		public MainPage()
		{
			var browser = new WebBrowser { Name = "Browser" };
			// Clicking Greet sets the paragraph to "Hello, " plus the field's value plus "!", e.g.
			// "Hello, Ann!".
			browser.NavigateToString(
				"<html><body>" +
				"<input id='name' value='' />" +
				"<button id='greet' onclick=\"document.getElementById('greeting').textContent = 'Hello, ' + document.getElementById('name').value + '!'\">Greet</button>" +
				"<p id='greeting'></p>" +
				"</body></html>");
			var grid = new Grid();
			grid.Children.Add(browser);
			Content = grid;
		}
	}
}
