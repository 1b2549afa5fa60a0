// Stands in for the model InlineResponse2005 of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /routers/activation/{pairingCode}.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse2005
    {
        /// <summary>
        /// Pairing state of a router: 1 free to pair, 2 already paired to another account.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum
        {
            [EnumMember(Value = "1")]
            _1 = 1,

            [EnumMember(Value = "2")]
            _2 = 2
        }

        /// <summary>
        /// Creates an empty InlineResponse2005 (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse2005()
        {
        }

        /// <summary>
        /// Pairing state of the router.
        /// </summary>
        [JsonProperty("status")]
        public StatusEnum? Status { get; set; }
    }
}
