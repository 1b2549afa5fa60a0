// Stands in for the model AccountsPerftestListResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /accounts/{accountId}/perftests.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsPerftestListResponse
    {
        /// <summary>
        /// Creates an empty AccountsPerftestListResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsPerftestListResponse()
        {
        }

        /// <summary>
        /// The tests of the account.
        /// </summary>
        [JsonProperty("data")]
        public Collection<PerftestResponse> Data { get; set; }
    }
}
