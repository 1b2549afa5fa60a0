// Stands in for the model GroupCreateRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /groups.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class GroupCreateRequest
    {
        /// <summary>
        /// Creates an empty GroupCreateRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public GroupCreateRequest()
        {
        }

        /// <summary>
        /// Creates a GroupCreateRequest with the given values.
        /// </summary>
        public GroupCreateRequest(string accountId = null, string name = null)
        {
            AccountId = accountId;
            Name = name;
        }

        /// <summary>
        /// Account the group belongs to.
        /// </summary>
        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        /// <summary>
        /// Name of the group.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
