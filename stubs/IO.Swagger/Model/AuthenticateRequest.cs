// Stands in for the model AuthenticateRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /authenticate: a user's sign-in.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AuthenticateRequest
    {
        /// <summary>
        /// Creates an empty AuthenticateRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AuthenticateRequest()
        {
        }

        /// <summary>
        /// Email address of the user.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Password of the user.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Whether a long-lived key is wanted.
        /// </summary>
        [JsonProperty("remember")]
        public bool? Remember { get; set; }
    }
}
