/*
 * Reads a JSON array of Query objects into a new QueryChain. Only deserialization is supported,
 * because writing throws NotSupportedException. CanConvert accepts QueryChain and any type derived
 * from it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telerik.MobileTesting.Extension.Querying
{
    public class QueryChainConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole array is deserialized first and then wrapped in a chain.
            var queries = serializer.Deserialize<IEnumerable<Query>>(reader);
            return new Telerik.MobileTesting.Extension.Querying.QueryChain(queries);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(QueryChain).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
