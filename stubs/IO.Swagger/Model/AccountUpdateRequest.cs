// Stands in for the model AccountUpdateRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /accounts/{accountId}: pairs a router with the account.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountUpdateRequest
    {
        /// <summary>
        /// Creates an empty AccountUpdateRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountUpdateRequest()
        {
        }

        /// <summary>
        /// Creates a AccountUpdateRequest with the given values.
        /// </summary>
        public AccountUpdateRequest(string pairingCode = null)
        {
            PairingCode = pairingCode;
        }

        /// <summary>
        /// Pairing code of the router.
        /// </summary>
        [JsonProperty("pairingCode")]
        public string PairingCode { get; set; }
    }
}
