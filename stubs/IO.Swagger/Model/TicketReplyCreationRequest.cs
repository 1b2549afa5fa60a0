// Stands in for the model TicketReplyCreationRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /accounts/{accountId}/tickets/{ticketId}.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class TicketReplyCreationRequest
    {
        /// <summary>
        /// Creates an empty TicketReplyCreationRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public TicketReplyCreationRequest()
        {
        }

        /// <summary>
        /// Creates a TicketReplyCreationRequest with the given values.
        /// </summary>
        public TicketReplyCreationRequest(string body = null)
        {
            Body = body;
        }

        /// <summary>
        /// Text of the reply.
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
