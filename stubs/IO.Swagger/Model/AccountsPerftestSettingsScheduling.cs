// Stands in for the model AccountsPerftestSettingsScheduling of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Schedules of the three kinds of test.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsPerftestSettingsScheduling
    {
        /// <summary>
        /// Creates an empty AccountsPerftestSettingsScheduling (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsPerftestSettingsScheduling()
        {
        }

        /// <summary>
        /// Creates a AccountsPerftestSettingsScheduling with the given values.
        /// </summary>
        public AccountsPerftestSettingsScheduling(AccountsPerftestSettingsSchedulingUpload upload = null, AccountsPerftestSettingsSchedulingUpload download = null, AccountsPerftestSettingsSchedulingLatency latency = null)
        {
            Upload = upload;
            Download = download;
            Latency = latency;
        }

        /// <summary>
        /// Schedule of the upload test.
        /// </summary>
        [JsonProperty("upload")]
        public AccountsPerftestSettingsSchedulingUpload Upload { get; set; }

        /// <summary>
        /// Schedule of the download test.
        /// </summary>
        [JsonProperty("download")]
        public AccountsPerftestSettingsSchedulingUpload Download { get; set; }

        /// <summary>
        /// Schedule of the latency test.
        /// </summary>
        [JsonProperty("latency")]
        public AccountsPerftestSettingsSchedulingLatency Latency { get; set; }
    }
}
