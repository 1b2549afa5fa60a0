// Stands in for the model VisitsListResponseVisits of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One visit of a device to a domain.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class VisitsListResponseVisits
    {
        /// <summary>
        /// Creates an empty VisitsListResponseVisits (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public VisitsListResponseVisits()
        {
        }

        /// <summary>
        /// Domain visited.
        /// </summary>
        [JsonProperty("domainName")]
        public string DomainName { get; set; }

        /// <summary>
        /// Time of the visit (epoch seconds, as text).
        /// </summary>
        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Name of the device's group.
        /// </summary>
        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// Name of the limit that applied.
        /// </summary>
        [JsonProperty("limitName")]
        public string LimitName { get; set; }

        /// <summary>
        /// Whether the visit is background noise.
        /// </summary>
        [JsonProperty("noise")]
        public bool? Noise { get; set; }

        /// <summary>
        /// Whether the visit was allowed.
        /// </summary>
        [JsonProperty("allowed")]
        public bool? Allowed { get; set; }

        /// <summary>
        /// Whether the domain is suspicious.
        /// </summary>
        [JsonProperty("suspicious")]
        public bool? Suspicious { get; set; }

        /// <summary>
        /// Whether the device was paused at the time.
        /// </summary>
        [JsonProperty("deviceDisabled")]
        public bool? DeviceDisabled { get; set; }
    }
}
