// Stands in for the model InlineResponse2001 of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /accounts/{accountId}/bandwidth/{channel}: one page of bandwidth points.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse2001
    {
        /// <summary>
        /// Creates an empty InlineResponse2001 (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse2001()
        {
        }

        /// <summary>
        /// Points of this page.
        /// </summary>
        [JsonProperty("data")]
        public Collection<InlineResponse2001Data> Data { get; set; }

        /// <summary>
        /// Whether more pages follow.
        /// </summary>
        [JsonProperty("hasMore")]
        public bool? HasMore { get; set; }

        /// <summary>
        /// Key of the next page.
        /// </summary>
        [JsonProperty("lastEvaluatedKey")]
        public string LastEvaluatedKey { get; set; }
    }
}
