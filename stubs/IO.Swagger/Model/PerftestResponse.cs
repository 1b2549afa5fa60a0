// Stands in for the model PerftestResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One performance (speed) test.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class PerftestResponse
    {
        /// <summary>
        /// How a test was started.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum CreationTypeEnum
        {
            [EnumMember(Value = "manual")]
            MANUAL,

            [EnumMember(Value = "scheduled")]
            SCHEDULED
        }

        /// <summary>
        /// Creates an empty PerftestResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public PerftestResponse()
        {
        }

        /// <summary>
        /// Kind of test.
        /// </summary>
        [JsonProperty("type")]
        public PerftestType? Type { get; set; }

        /// <summary>
        /// State of the test.
        /// </summary>
        [JsonProperty("status")]
        public PerftestStatus? Status { get; set; }

        /// <summary>
        /// How the test was started.
        /// </summary>
        [JsonProperty("creationType")]
        public CreationTypeEnum? CreationType { get; set; }

        /// <summary>
        /// Time the test was asked for (epoch seconds).
        /// </summary>
        [JsonProperty("creationTime")]
        public long? CreationTime { get; set; }

        /// <summary>
        /// Time the test ended (epoch seconds).
        /// </summary>
        [JsonProperty("endTime")]
        public long? EndTime { get; set; }

        /// <summary>
        /// Length of the test in seconds.
        /// </summary>
        [JsonProperty("duration")]
        public int? Duration { get; set; }

        /// <summary>
        /// Result: bytes per second, or milliseconds for latency.
        /// </summary>
        [JsonProperty("result")]
        public int? Result { get; set; }
    }
}
