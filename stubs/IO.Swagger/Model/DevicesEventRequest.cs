// Stands in for the model DevicesEventRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /devices/event.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class DevicesEventRequest
    {
        /// <summary>
        /// Kind of a device event.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum EventTypeEnum
        {
            [EnumMember(Value = "tamper")]
            Tamper
        }

        /// <summary>
        /// Creates an empty DevicesEventRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public DevicesEventRequest()
        {
        }

        /// <summary>
        /// Creates a DevicesEventRequest with the given values.
        /// </summary>
        public DevicesEventRequest(EventTypeEnum? eventType = null)
        {
            EventType = eventType;
        }

        /// <summary>
        /// Kind of the event.
        /// </summary>
        [JsonProperty("eventType")]
        public EventTypeEnum? EventType { get; set; }
    }
}
