// Stands in for the model AuthenticateResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of POST /authenticate.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AuthenticateResponse
    {
        /// <summary>
        /// Creates an empty AuthenticateResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AuthenticateResponse()
        {
        }

        /// <summary>
        /// Key of the user.
        /// </summary>
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        /// <summary>
        /// Seconds until the key expires.
        /// </summary>
        [JsonProperty("apiKeyExpiration")]
        public long? ApiKeyExpiration { get; set; }
    }
}
