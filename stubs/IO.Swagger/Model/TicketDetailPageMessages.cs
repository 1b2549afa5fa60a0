// Stands in for the model TicketDetailPageMessages of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One page of a ticket's messages.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class TicketDetailPageMessages
    {
        /// <summary>
        /// Creates an empty TicketDetailPageMessages (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public TicketDetailPageMessages()
        {
        }

        /// <summary>
        /// Messages of this page.
        /// </summary>
        [JsonProperty("data")]
        public Collection<TicketMessage> Data { get; set; }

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
