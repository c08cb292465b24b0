// Stand-in for System.Windows of the Windows Phone runtime: the application, the dependency
// objects and the elements that the extension and the example use.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
	public class Application
	{
		public static Application Current { get; private set; }

		public UIElement RootVisual { get; set; }

		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		public Application()
		{
			Current = this;
		}

		/// <summary>
		/// Raises UnhandledException and tells whether a handler set Handled.
		/// </summary>
		internal bool OnUnhandledException(Exception exception)
		{
			var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
			var handler = UnhandledException;
			if (handler != null)
			{
				handler(this, args);
			}
			return args.Handled;
		}
	}

	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		public Exception ExceptionObject { get; set; }

		public bool Handled { get; set; }
	}

	public class Deployment
	{
		public static Deployment Current { get; } = new Deployment();

		public Dispatcher Dispatcher { get; } = new Dispatcher();
	}

	public class DependencyProperty
	{
	}

	public class DependencyObject
	{
		private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

		public object GetValue(DependencyProperty property)
		{
			return ReadLocalValue(property);
		}

		public void SetValue(DependencyProperty property, object value)
		{
			_values[property] = value;
		}

		public object ReadLocalValue(DependencyProperty property)
		{
			object value;
			return _values.TryGetValue(property, out value) ? value : null;
		}
	}

	public class UIElement : DependencyObject
	{
		/// <summary>
		/// The elements directly below this one in the visual tree.
		/// </summary>
		internal virtual IList<UIElement> VisualChildren
		{
			get { return new UIElement[0]; }
		}
	}

	public class FrameworkElement : UIElement
	{
		public static readonly DependencyProperty NameProperty = new DependencyProperty();

		public string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}
	}
}

namespace System.Windows.Threading
{
	using System.Collections.Concurrent;
	using System.Runtime.ExceptionServices;
	using System.Threading;

	/// <summary>
	/// Runs queued actions in order on one UI thread. An action's exception goes to
	/// Application.UnhandledException and, when no handler marks it handled, ends the process.
	/// </summary>
	public class Dispatcher
	{
		private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

		internal Dispatcher()
		{
			new Thread(Run) { IsBackground = true, Name = "UI" }.Start();
		}

		public void BeginInvoke(Action action)
		{
			_queue.Add(action);
		}

		private void Run()
		{
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					if (Application.Current == null || !Application.Current.OnUnhandledException(ex))
					{
						ExceptionDispatchInfo.Capture(ex).Throw();
					}
				}
			}
		}
	}
}

namespace System.Windows.Media
{
	public static class VisualTreeHelper
	{
		public static int GetChildrenCount(DependencyObject reference)
		{
			var element = reference as UIElement;
			return element == null ? 0 : element.VisualChildren.Count;
		}

		public static DependencyObject GetChild(DependencyObject reference, int childIndex)
		{
			return ((UIElement)reference).VisualChildren[childIndex];
		}
	}
}

namespace System.Windows.Controls
{
	public class Grid : FrameworkElement
	{
		public List<UIElement> Children { get; } = new List<UIElement>();

		internal override IList<UIElement> VisualChildren
		{
			get { return Children; }
		}
	}
}
