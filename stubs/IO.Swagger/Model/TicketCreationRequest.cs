// Stands in for the model TicketCreationRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /accounts/{accountId}/tickets.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class TicketCreationRequest
    {
        /// <summary>
        /// Creates an empty TicketCreationRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public TicketCreationRequest()
        {
        }

        /// <summary>
        /// Creates a TicketCreationRequest with the given values.
        /// </summary>
        public TicketCreationRequest(string subject = null, string body = null)
        {
            Subject = subject;
            Body = body;
        }

        /// <summary>
        /// Subject of the new ticket.
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// First message of the new ticket.
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
