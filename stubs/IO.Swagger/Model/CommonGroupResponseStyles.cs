// Stands in for the model CommonGroupResponseStyles of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The look of a group.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class CommonGroupResponseStyles
    {
        /// <summary>
        /// Creates an empty CommonGroupResponseStyles (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public CommonGroupResponseStyles()
        {
        }

        /// <summary>
        /// Address of the group's picture.
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
    }
}
