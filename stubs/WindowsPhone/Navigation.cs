// Stand-in for System.Windows.Navigation and the frame and page of Microsoft.Phone.Controls in
// the Windows Phone runtime. A page URI "/Name.xaml" maps to the PhoneApplicationPage class
// Name, as XAML's page mapping does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
	public class NavigationService
	{
		private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

		internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
		{
			_frame = frame;
		}

		public bool Navigate(Uri source)
		{
			return _frame.Navigate(source);
		}
	}

	public class NavigatingCancelEventArgs : CancelEventArgs
	{
		public Uri Uri { get; internal set; }
	}

	public class NavigationEventArgs : EventArgs
	{
		public Uri Uri { get; internal set; }

		public object Content { get; internal set; }
	}
}

namespace Microsoft.Phone.Controls
{
	public class PhoneApplicationPage : FrameworkElement
	{
		public UIElement Content { get; set; }

		internal override IList<UIElement> VisualChildren
		{
			get { return Content == null ? base.VisualChildren : new[] { Content }; }
		}
	}

	public class PhoneApplicationFrame : FrameworkElement
	{
		public PhoneApplicationFrame()
		{
			NavigationService = new NavigationService(this);
		}

		public NavigationService NavigationService { get; private set; }

		public object Content { get; private set; }

		public event EventHandler<NavigatingCancelEventArgs> Navigating;

		public event EventHandler<NavigationEventArgs> Navigated;

		/// <summary>
		/// Raises Navigating; unless it is cancelled, shows the page of the URI and raises
		/// Navigated.
		/// </summary>
		public bool Navigate(Uri source)
		{
			var navigating = new NavigatingCancelEventArgs { Uri = source };
			if (Navigating != null)
			{
				Navigating(NavigationService, navigating);
			}
			if (navigating.Cancel)
			{
				return false;
			}

			var pageName = Path.GetFileNameWithoutExtension(source.OriginalString.Split('?')[0]);
			var pageType = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
				.First(t => t.IsSubclassOf(typeof(PhoneApplicationPage)) && t.Name == pageName);
			Content = Activator.CreateInstance(pageType);
			if (Navigated != null)
			{
				Navigated(this, new NavigationEventArgs { Uri = source, Content = Content });
			}
			return true;
		}
	}
}
