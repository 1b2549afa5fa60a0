// Stands in for the model CategoriesListResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A category of domains (GET /categories).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class CategoriesListResponse
    {
        /// <summary>
        /// Creates an empty CategoriesListResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public CategoriesListResponse()
        {
        }

        /// <summary>
        /// Id of the category.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the category.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
