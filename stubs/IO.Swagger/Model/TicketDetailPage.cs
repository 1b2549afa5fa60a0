// Stands in for the model TicketDetailPage of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /accounts/{accountId}/tickets/{ticketId}.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class TicketDetailPage
    {
        /// <summary>
        /// Creates an empty TicketDetailPage (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public TicketDetailPage()
        {
        }

        /// <summary>
        /// One page of the ticket's messages.
        /// </summary>
        [JsonProperty("messages")]
        public TicketDetailPageMessages Messages { get; set; }
    }
}
