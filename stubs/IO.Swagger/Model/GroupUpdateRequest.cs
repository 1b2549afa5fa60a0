// Stands in for the model GroupUpdateRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /groups/{id}. Null members are left unchanged.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class GroupUpdateRequest
    {
        /// <summary>
        /// Creates an empty GroupUpdateRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public GroupUpdateRequest()
        {
        }

        /// <summary>
        /// Creates a GroupUpdateRequest with the given values.
        /// </summary>
        public GroupUpdateRequest(string name = null, string avatar = null)
        {
            Name = name;
            Avatar = avatar;
        }

        /// <summary>
        /// New name of the group.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// New avatar of the group.
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
    }
}
