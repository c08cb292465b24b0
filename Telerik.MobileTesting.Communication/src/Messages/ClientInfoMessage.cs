/*
 * Holds the client details carried as the data of a ClientInfoResponseMessage: a version, one
 * capability, an identity and the platform info. The three-argument constructor chains to the
 * resume-id one and then replaces the assembly-derived version.
 */
using System;
using System.Reflection;

namespace Telerik.MobileTesting.Communication.Messages
{
    public class ClientInfoMessage
    {
        /// <summary>
        /// MinorRevision is the low 16 bits of the assembly's revision number, so only that part is
        /// reported.
        /// </summary>
        public string version = Assembly.GetExecutingAssembly().GetName().Version.MinorRevision.ToString();
        public string[] capabilities = new string[1]{"automation_execution_agent"};
        public ClientIdentity identity = new ClientIdentity();

        public ClientInfoMessage(IPlatformInfo platformInfo)
        {
            this.platformInfo = platformInfo;
        }

        public ClientInfoMessage(IPlatformInfo platformInfo, Guid resumeId)
        {
            this.platformInfo = platformInfo;
            // An empty Guid, the default when no resume id is supplied, leaves resumeId null.
            if(resumeId != Guid.Empty)
            {
                identity.resumeId = resumeId.ToString();
            }
        }

        public ClientInfoMessage(string version, IPlatformInfo platformInfo, Guid resumeId)
            : this(platformInfo, resumeId)
        {
            this.version = version;
        }

        public IPlatformInfo platformInfo { get; private set; }
  }
}
