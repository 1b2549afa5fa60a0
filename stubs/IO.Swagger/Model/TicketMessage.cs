// Stands in for the model TicketMessage of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One message of a support ticket.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class TicketMessage
    {
        /// <summary>
        /// Creates an empty TicketMessage (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public TicketMessage()
        {
        }

        /// <summary>
        /// Id of the message.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Time the message was sent (epoch seconds).
        /// </summary>
        [JsonProperty("createdAt")]
        public int? CreatedAt { get; set; }

        /// <summary>
        /// Who sent the message.
        /// </summary>
        [JsonProperty("sender")]
        public string Sender { get; set; }

        /// <summary>
        /// Text of the message (may hold HTML).
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
