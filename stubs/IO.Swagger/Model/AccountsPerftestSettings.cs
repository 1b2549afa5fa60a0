// Stands in for the model AccountsPerftestSettings of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Performance test settings of an account (GET and POST /accounts/{accountId}/perftests/settings).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsPerftestSettings
    {
        /// <summary>
        /// Creates an empty AccountsPerftestSettings (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsPerftestSettings()
        {
        }

        /// <summary>
        /// Creates a AccountsPerftestSettings with the given values.
        /// </summary>
        public AccountsPerftestSettings(AccountsPerftestSettingsExpectations expectations = null, AccountsPerftestSettingsScheduling scheduling = null)
        {
            Expectations = expectations;
            Scheduling = scheduling;
        }

        /// <summary>
        /// Line speeds the account pays for.
        /// </summary>
        [JsonProperty("expectations")]
        public AccountsPerftestSettingsExpectations Expectations { get; set; }

        /// <summary>
        /// When tests run.
        /// </summary>
        [JsonProperty("scheduling")]
        public AccountsPerftestSettingsScheduling Scheduling { get; set; }
    }
}
