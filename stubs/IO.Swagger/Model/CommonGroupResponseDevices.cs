// Stands in for the model CommonGroupResponseDevices of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A device of a group.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class CommonGroupResponseDevices
    {
        /// <summary>
        /// Creates an empty CommonGroupResponseDevices (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public CommonGroupResponseDevices()
        {
        }

        /// <summary>
        /// Id of the device.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Whether the device is connected to the router.
        /// </summary>
        [JsonProperty("connected")]
        public bool? Connected { get; set; }

        /// <summary>
        /// Whether the device is connected through the phone app.
        /// </summary>
        [JsonProperty("connectedMobile")]
        public bool? ConnectedMobile { get; set; }

        /// <summary>
        /// Whether the device may use the network.
        /// </summary>
        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        /// <summary>
        /// Whether the device is shown.
        /// </summary>
        [JsonProperty("show")]
        public bool? Show { get; set; }

        /// <summary>
        /// Whether the device was shown automatically.
        /// </summary>
        [JsonProperty("autoShow")]
        public bool? AutoShow { get; set; }

        /// <summary>
        /// Whether the device's visits are not recorded.
        /// </summary>
        [JsonProperty("doNotTrack")]
        public bool? DoNotTrack { get; set; }

        /// <summary>
        /// Last time the device was seen (ISO-8601).
        /// </summary>
        [JsonProperty("lastHeartbeat")]
        public string LastHeartbeat { get; set; }

        /// <summary>
        /// Time the device was first seen (ISO-8601).
        /// </summary>
        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        /// <summary>
        /// MAC address of the device.
        /// </summary>
        [JsonProperty("mac")]
        public string Mac { get; set; }

        /// <summary>
        /// Host name of the device.
        /// </summary>
        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        /// <summary>
        /// Maker of the device's network card.
        /// </summary>
        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        /// <summary>
        /// IP addresses of the device.
        /// </summary>
        [JsonProperty("ips")]
        public string Ips { get; set; }

        /// <summary>
        /// Returns the JSON form of this object.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
