// Stands in for the model EmailAvailabilityReturn of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /users/email/{email}.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class EmailAvailabilityReturn
    {
        /// <summary>
        /// Availability of an email address.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum
        {
            [EnumMember(Value = "available")]
            Available,

            [EnumMember(Value = "unavailable")]
            Unavailable
        }

        /// <summary>
        /// Creates an empty EmailAvailabilityReturn (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public EmailAvailabilityReturn()
        {
        }

        /// <summary>
        /// Whether the email is still free.
        /// </summary>
        [JsonProperty("status")]
        public StatusEnum? Status { get; set; }
    }
}
