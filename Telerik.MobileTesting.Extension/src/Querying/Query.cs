using System.Collections.Generic;
using Newtonsoft.Json;
namespace Telerik.MobileTesting.Extension.Querying
{
  public class Query
  {
    /// <summary>
    /// Relative index against the query results
    /// </summary>
    public int index;
    /// <summary>
    /// Serialized as "class", since that word is reserved in C#.
    /// </summary>
    [JsonProperty(PropertyName = "class")]
    public string Class { get; set; }
    public List<KeyValuePair<string, object>> properties { get; set; }
  }
}
