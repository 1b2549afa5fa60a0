// Stands in for the model AccountsListResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// An account (GET /accounts/{accountId}).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsListResponse
    {
        /// <summary>
        /// Creates an empty AccountsListResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsListResponse()
        {
        }

        /// <summary>
        /// Id of the account.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Router paired with the account, or null.
        /// </summary>
        [JsonProperty("router")]
        public AccountsListResponseRouter Router { get; set; }

        /// <summary>
        /// What the account is allowed to use.
        /// </summary>
        [JsonProperty("entitlements")]
        public Collection<AccountsListResponseEntitlements> Entitlements { get; set; }
    }
}
