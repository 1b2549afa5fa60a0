// Stands in for the model InlineResponse2002 of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /organizations/{organizationId}/ssoredirect.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse2002
    {
        /// <summary>
        /// Creates an empty InlineResponse2002 (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse2002()
        {
        }

        /// <summary>
        /// Address to open.
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
