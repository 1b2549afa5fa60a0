// Stands in for the model TicketOverview of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A support ticket as listed.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class TicketOverview
    {
        /// <summary>
        /// Creates an empty TicketOverview (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public TicketOverview()
        {
        }

        /// <summary>
        /// Id of the ticket.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// State of the ticket.
        /// </summary>
        [JsonProperty("status")]
        public TicketStatus? Status { get; set; }

        /// <summary>
        /// Time the ticket was opened (epoch seconds).
        /// </summary>
        [JsonProperty("createdAt")]
        public int? CreatedAt { get; set; }

        /// <summary>
        /// Subject of the ticket.
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; set; }
    }
}
