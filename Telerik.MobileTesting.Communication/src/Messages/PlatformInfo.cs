/*
 * Describes the device: PlatformInfo reads the phone's display name and OS details when it is
 * built, Browser supplies fixed browser values, and ClientIdentity holds an optional resume id
 * alongside a shared key.
 */
using System;
using Windows.Networking.Proximity;

namespace Telerik.MobileTesting.Communication.Messages
{
  public class Browser
  {
    public string name = "MSIE";
    public string version = "10.0";
  }

  public class PlatformInfo : IPlatformInfo
  {
    public PlatformInfo()
    {
      // An exception stops the assignments where it happens, so every property after that point,
      // such as browser, stays null.
      try
      {
        this.platformKey = "wp8";
        this.name = PeerFinder.DisplayName;
        // Only the major OS version is used, so version 8.0.10211 gives "Windows Phone 8".
        this.platform = "Windows Phone " + Environment.OSVersion.Version.Major;
        this.system = Environment.OSVersion.Platform.ToString();
        this.systemVersion = Environment.OSVersion.Version.ToString();
        this.browser = new Browser();
        
      }
      catch (Exception)
      {  // do nothing
      }
    }

    
    

    public string platformKey{get; private set;}
    public string name { get; private set; }

    public string platform { get; private set; }

    public string system { get; private set; }

    public string systemVersion { get; private set; }

    public Browser browser { get; private set; }
  }

  public class ClientIdentity
  {
    public string resumeId { get; set; }

    public string sharedKey = "00000000-0000-0000-0000-000000000000";
  }
}
