// Stands in for the model InlineResponse2001Devices of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Use of one device in a bandwidth period.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse2001Devices
    {
        /// <summary>
        /// Creates an empty InlineResponse2001Devices (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse2001Devices()
        {
        }

        /// <summary>
        /// Id of the device.
        /// </summary>
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Bytes downloaded.
        /// </summary>
        [JsonProperty("downloadConsumed")]
        public long? DownloadConsumed { get; set; }

        /// <summary>
        /// Bytes uploaded.
        /// </summary>
        [JsonProperty("uploadConsumed")]
        public long? UploadConsumed { get; set; }
    }
}
