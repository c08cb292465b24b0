/*
 * Defines outgoing messages: each response gets a fresh Guid string as its id and carries an
 * untyped data payload plus optional addressing fields. ClientInfoResponseMessage fills data with
 * a ClientInfoMessage built from the platform info, resume id and version it is given.
 */
using System;

namespace Telerik.MobileTesting.Communication.Messages
{
  public class ResponseMessage
  {
    public ResponseMessage()
    {
      id = Guid.NewGuid().ToString();
    }

    public string toId { get; set; }

    public string id { get; set; }

    public object data { get; set; }

    public string responseToMessageId { get; set; }
  }

  public class ClientInfoResponseMessage : ResponseMessage
  {
    public string fromId { get; set; }

    public ClientInfoResponseMessage(IPlatformInfo platformInfo)
    {
      this.data = new ClientInfoMessage(platformInfo);
      this.id = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// A call that passes only platformInfo binds to the one-argument constructor above, not to
    /// this one.
    /// </summary>
    public ClientInfoResponseMessage(IPlatformInfo platformInfo, Guid resumeId = new Guid())
    {
      this.data = new ClientInfoMessage(platformInfo, resumeId);
      this.id = Guid.NewGuid().ToString();
    }

    public ClientInfoResponseMessage(string version, IPlatformInfo platformInfo, Guid resumeId = new Guid())
    {
      this.data = new ClientInfoMessage(version, platformInfo, resumeId);
      this.id = Guid.NewGuid().ToString();
    }
  }
}
