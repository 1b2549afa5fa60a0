// Stands in for the model InlineResponse200 of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /accounts/{accountId}/tickets: one page of tickets.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse200
    {
        /// <summary>
        /// Creates an empty InlineResponse200 (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse200()
        {
        }

        /// <summary>
        /// Tickets of this page.
        /// </summary>
        [JsonProperty("data")]
        public Collection<TicketOverview> Data { get; set; }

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
