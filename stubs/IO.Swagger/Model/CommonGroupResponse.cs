// Stands in for the model CommonGroupResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A group of devices (GET /groups, GET /groups/{id}).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class CommonGroupResponse
    {
        /// <summary>
        /// Creates an empty CommonGroupResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public CommonGroupResponse()
        {
        }

        /// <summary>
        /// Id of the group.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the group.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Devices in the group.
        /// </summary>
        [JsonProperty("devices")]
        public Collection<CommonGroupResponseDevices> Devices { get; set; }

        /// <summary>
        /// Look of the group.
        /// </summary>
        [JsonProperty("styles")]
        public CommonGroupResponseStyles Styles { get; set; }

        /// <summary>
        /// Whether this is the account's default group.
        /// </summary>
        [JsonProperty("default")]
        public bool? Default { get; set; }

        /// <summary>
        /// Returns the JSON form of this object.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
