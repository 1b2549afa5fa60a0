// Stands in for the model AccountsPerftestSettingsSchedulingUpload of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Schedule of an upload or download test.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsPerftestSettingsSchedulingUpload
    {
        /// <summary>
        /// Creates an empty AccountsPerftestSettingsSchedulingUpload (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsPerftestSettingsSchedulingUpload()
        {
        }

        /// <summary>
        /// Creates a AccountsPerftestSettingsSchedulingUpload with the given values.
        /// </summary>
        public AccountsPerftestSettingsSchedulingUpload(AccountsPerftestSettingsInterval? interval = null, int? offset = null, int? duration = null, int? delayLoadUp = null, int? delayLoadDown = null)
        {
            Interval = interval;
            Offset = offset;
            Duration = duration;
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
        /// Length of the test in seconds.
        /// </summary>
        [JsonProperty("duration")]
        public int? Duration { get; set; }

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
