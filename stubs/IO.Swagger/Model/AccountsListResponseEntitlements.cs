// Stands in for the model AccountsListResponseEntitlements of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One entitlement of an account: a name and a value (greater than 0 means allowed).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsListResponseEntitlements
    {
        /// <summary>
        /// Creates an empty AccountsListResponseEntitlements (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsListResponseEntitlements()
        {
        }

        /// <summary>
        /// Name of the entitlement.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Value of the entitlement.
        /// </summary>
        [JsonProperty("value")]
        public int? Value { get; set; }
    }
}
