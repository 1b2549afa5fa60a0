// Stands in for the model AccountsPerftestSettingsSchedulingLatency of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Schedule of a latency test.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsPerftestSettingsSchedulingLatency
    {
        /// <summary>
        /// Creates an empty AccountsPerftestSettingsSchedulingLatency (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsPerftestSettingsSchedulingLatency()
        {
        }

        /// <summary>
        /// Creates a AccountsPerftestSettingsSchedulingLatency with the given values.
        /// </summary>
        public AccountsPerftestSettingsSchedulingLatency(AccountsPerftestSettingsInterval? interval = null, int? offset = null, int? delayLoadUp = null, int? delayLoadDown = null)
        {
            Interval = interval;
            Offset = offset;
            DelayLoadUp = delayLoadUp;
            DelayLoadDown = delayLoadDown;
        }

        /// <summary>
        /// How often the test runs.
        /// </summary>
        [JsonProperty("interval")]
        public AccountsPerftestSettingsInterval? Interval { get; set; }

        /// <summary>
        /// Offset of the run within the interval, in seconds.
        /// </summary>
        [JsonProperty("offset")]
        public int? Offset { get; set; }

        /// <summary>
        /// Delay before the upload load, in seconds.
        /// </summary>
        [JsonProperty("delayLoadUp")]
        public int? DelayLoadUp { get; set; }

        /// <summary>
        /// Delay before the download load, in seconds.
        /// </summary>
        [JsonProperty("delayLoadDown")]
        public int? DelayLoadDown { get; set; }
    }
}
