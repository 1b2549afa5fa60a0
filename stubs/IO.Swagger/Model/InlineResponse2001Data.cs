// Stands in for the model InlineResponse2001Data of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One bandwidth point: the bytes used in a period.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse2001Data
    {
        /// <summary>
        /// Creates an empty InlineResponse2001Data (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse2001Data()
        {
        }

        /// <summary>
        /// End of the period (epoch seconds).
        /// </summary>
        [JsonProperty("periodEnd")]
        public long? PeriodEnd { get; set; }

        /// <summary>
        /// Bytes downloaded in the period.
        /// </summary>
        [JsonProperty("downloadConsumed")]
        public long? DownloadConsumed { get; set; }

        /// <summary>
        /// Bytes uploaded in the period.
        /// </summary>
        [JsonProperty("uploadConsumed")]
        public long? UploadConsumed { get; set; }

        /// <summary>
        /// Use per device in the period.
        /// </summary>
        [JsonProperty("devices")]
        public Collection<InlineResponse2001Devices> Devices { get; set; }
    }
}
