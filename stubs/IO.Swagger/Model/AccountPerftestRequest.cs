// Stands in for the model AccountPerftestRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /accounts/{accountId}/perftests: asks the router for a test.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountPerftestRequest
    {
        /// <summary>
        /// Creates an empty AccountPerftestRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountPerftestRequest()
        {
        }

        /// <summary>
        /// Creates a AccountPerftestRequest with the given values.
        /// </summary>
        public AccountPerftestRequest(PerftestType? type = null, int? duration = null)
        {
            Type = type;
            Duration = duration;
        }

        /// <summary>
        /// Kind of test.
        /// </summary>
        [JsonProperty("type")]
        public PerftestType? Type { get; set; }

        /// <summary>
        /// Length of the test in seconds.
        /// </summary>
        [JsonProperty("duration")]
        public int? Duration { get; set; }
    }
}
