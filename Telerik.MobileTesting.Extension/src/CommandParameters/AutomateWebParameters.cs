/*
 * Defines the JSON shape of an automateWeb command: an optional query chain for the host control,
 * read through QueryChainConverter, and a webCommand holding a command name and free-form params.
 */
using Newtonsoft.Json;

namespace Telerik.MobileTesting.Extension.CommandParameters
{
    public class WebCommand
    {
        public string cmd { get; set; }

        [JsonProperty(PropertyName="params", NullValueHandling = NullValueHandling.Ignore)]
        public dynamic Parameters { get; set; }
    }

    public class CommandParameters
    {
        /// <summary>
        /// Represents the query to locate an object to execute commands on.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(Telerik.MobileTesting.Extension.Querying.QueryChainConverter))]
        public Telerik.MobileTesting.Extension.Querying.QueryChain query { get; set; }
    }

    public class AutomateWebParameters : CommandParameters
    {
        public WebCommand webCommand { get; set; }

        /// <summary>
        /// Yields empty text when webCommand, params or params.query is absent; otherwise it is the
        /// query's text form.
        /// </summary>
        [JsonIgnore]
        public string WebCommandQuery { get { return webCommand != null && webCommand.Parameters != null && webCommand.Parameters.query != null ? webCommand.Parameters.query.ToString() : ""; } }
    }
}
