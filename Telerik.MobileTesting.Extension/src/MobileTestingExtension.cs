/*
 * Hooks into the app's root frame so that a launch URI containing "TelerikMobileTesting" starts a
 * test session instead of opening a page. When such a navigation arrives, it creates a connection
 * handler, registers command handlers and global exception hooks, and reads the server address
 * from the URI. It then navigates to the manifest's default page, and connects to the server once
 * that navigation completes. Unhandled and unobserved exceptions are reported along with the
 * connection handler's last message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Telerik.MobileTesting.Communication;
using Telerik.MobileTesting.Communication.Messages;
using Telerik.MobileTesting.Extension.CommandHandlers;
using Telerik.MobileTesting.Extension.Utilities;
using System.Linq;
using System.Xml.Linq;


namespace Telerik.MobileTesting.Extension
{
  public sealed class MobileTestingExtension
  {
    /// <summary>
    /// Lazy creates the single instance on the first read of Instance; its default mode lets only
    /// one thread run the factory.
    /// </summary>
    private static readonly Lazy<MobileTestingExtension> _instance
      = new Lazy<MobileTestingExtension>(() => new MobileTestingExtension());

    private const string _uriQuery = "wsserver=";

    private PhoneApplicationFrame _rootFrame;
    private ConnectionHandler _connectionHandler;
    private Uri _serverUri;

    public static MobileTestingExtension Instance
    {
      get
      {
        return _instance.Value;
      }
    }

    private MobileTestingExtension()
    {
    }

    public void Init(PhoneApplicationFrame rootFrame)
    {
      try
      {
        rootFrame.Navigating += this.rootFrame_Navigating;
        this._rootFrame = rootFrame;
      }
      catch (Exception)
      {
      }
    }

    private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
      e.SetObserved();
      ExceptionHandler.Instance.HandleException(e.Exception, this._connectionHandler.LastMessage);
    }

    private void Catch_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
    {
      // Marking the exception handled keeps the app from shutting down, so the test session can
      // report it and go on.
      e.Handled = true;
      ExceptionHandler.Instance.HandleException(e.ExceptionObject, this._connectionHandler.LastMessage);
    }

    void rootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
    {
      if (e.Uri.ToString().Contains("TelerikMobileTesting"))
      {
        this._connectionHandler = new ConnectionHandler();
        CommandHandlerFactory.Instance.AddCommandHandler("wp8.automateWeb", (p) => new AutomateWebHandler());
        // The connection is suspended when the handler is created by the factory, before the
        // returned EndExecutionHandler runs.
        CommandHandlerFactory.Instance.AddCommandHandler("coreApi.endExecution", (p) => { _connectionHandler.Suspend(); return new EndExecutionHandler(); });

        ExceptionHandler.Instance.RegisterConnectionService(this._connectionHandler);
        Application.Current.UnhandledException += Catch_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        // The marker navigation is cancelled so it never shows as a page; the real start page is
        // navigated to below instead.
        e.Cancel = true;
        var unescapedUri = Uri.UnescapeDataString(e.Uri.ToString());
        // Everything after "wsserver=" in the unescaped URI becomes the server address, so the
        // parameter must be the last one in the query.
        unescapedUri = unescapedUri.Substring(unescapedUri.IndexOf(_uriQuery) + _uriQuery.Length);
        _serverUri = new Uri(unescapedUri);

        // Subscribed before the redirect below, so the connection opens only once the default page
        // has finished navigating.
        this._rootFrame.Navigated += this.rootFrame_OnNavigated;

        // Navigate to the default page declared in the app manifest
        Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          var ns = sender as NavigationService;
          ns.Navigate(new Uri("/" + GetDefaultNavigationXaml(), UriKind.Relative));
        }));

      }
    }

    void rootFrame_OnNavigated(object sender, NavigationEventArgs e)
    {

      this._connectionHandler.Connect(this._serverUri);
      // Unsubscribing makes the connect happen only once, not on every later page change.
      this._rootFrame.Navigated -= this.rootFrame_OnNavigated;
    }

    /// <summary>
    /// Get the value of the 'NavigationPage' attribute in WMAppManifest.xml.
    /// </summary>
    string GetDefaultNavigationXaml()
    {
      var xelement = XElement.Load("WMAppManifest.xml");
      // Uses the first DefaultTask under Tasks; First throws if the manifest has none.
      return xelement.Descendants("Tasks").Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
    }


  }
}
