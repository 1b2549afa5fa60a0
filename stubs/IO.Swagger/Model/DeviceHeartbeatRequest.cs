// Stands in for the model DeviceHeartbeatRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /devices/heartbeat.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class DeviceHeartbeatRequest
    {
        /// <summary>
        /// Creates an empty DeviceHeartbeatRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public DeviceHeartbeatRequest()
        {
        }

        /// <summary>
        /// Creates a DeviceHeartbeatRequest with the given values.
        /// </summary>
        public DeviceHeartbeatRequest(int? uptime = null, string version = null)
        {
            Uptime = uptime;
            Version = version;
        }

        /// <summary>
        /// Seconds the device has been up.
        /// </summary>
        [JsonProperty("uptime")]
        public int? Uptime { get; set; }

        /// <summary>
        /// App version of the device.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
