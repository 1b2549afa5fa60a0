// Stands in for the model DeviceUpdateRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /devices/{id}. Null members are left unchanged.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class DeviceUpdateRequest
    {
        /// <summary>
        /// Creates an empty DeviceUpdateRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public DeviceUpdateRequest()
        {
        }

        /// <summary>
        /// Creates a DeviceUpdateRequest with the given values.
        /// </summary>
        public DeviceUpdateRequest(string groupId = null, string name = null, bool? enabled = null, bool? show = null, bool? doNotTrack = null)
        {
            GroupId = groupId;
            Name = name;
            Enabled = enabled;
            Show = show;
            DoNotTrack = doNotTrack;
        }

        /// <summary>
        /// Group to move the device to.
        /// </summary>
        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        /// <summary>
        /// New name of the device.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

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
        /// Whether the device's visits are not recorded.
        /// </summary>
        [JsonProperty("doNotTrack")]
        public bool? DoNotTrack { get; set; }
    }
}
