// Stands in for the model AccountsListResponseRouter of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The router of an account.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsListResponseRouter
    {
        /// <summary>
        /// Creates an empty AccountsListResponseRouter (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsListResponseRouter()
        {
        }

        /// <summary>
        /// Features the router offers, such as "perftest" and "bandwidth".
        /// </summary>
        [JsonProperty("capabilities")]
        public Collection<string> Capabilities { get; set; }

        /// <summary>
        /// Whether the router is connected to the service.
        /// </summary>
        [JsonProperty("connected")]
        public bool? Connected { get; set; }
    }
}
