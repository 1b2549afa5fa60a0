// Stands in for the model OrganizationResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /organizations/{organizationId}.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class OrganizationResponse
    {
        /// <summary>
        /// Creates an empty OrganizationResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public OrganizationResponse()
        {
        }
    }
}
