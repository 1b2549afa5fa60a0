// Stands in for the model AccountsPerftestSettingsExpectations of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Expected line speeds, in bytes per second.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class AccountsPerftestSettingsExpectations
    {
        /// <summary>
        /// Creates an empty AccountsPerftestSettingsExpectations (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public AccountsPerftestSettingsExpectations()
        {
        }

        /// <summary>
        /// Creates a AccountsPerftestSettingsExpectations with the given values.
        /// </summary>
        public AccountsPerftestSettingsExpectations(int? upload = null, int? download = null)
        {
            Upload = upload;
            Download = download;
        }

        /// <summary>
        /// Expected upload speed in bytes per second.
        /// </summary>
        [JsonProperty("upload")]
        public int? Upload { get; set; }

        /// <summary>
        /// Expected download speed in bytes per second.
        /// </summary>
        [JsonProperty("download")]
        public int? Download { get; set; }
    }
}
