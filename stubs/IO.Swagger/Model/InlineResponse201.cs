// Stands in for the model InlineResponse201 of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of POST /accounts/{accountId}/tickets.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class InlineResponse201
    {
        /// <summary>
        /// Creates an empty InlineResponse201 (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public InlineResponse201()
        {
        }
    }
}
