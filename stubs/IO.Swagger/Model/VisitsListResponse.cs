// Stands in for the model VisitsListResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /visits: one page of visits.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class VisitsListResponse
    {
        /// <summary>
        /// Creates an empty VisitsListResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public VisitsListResponse()
        {
        }

        /// <summary>
        /// Visits of this page.
        /// </summary>
        [JsonProperty("visits")]
        public Collection<VisitsListResponseVisits> Visits { get; set; }

        /// <summary>
        /// Key of the next page.
        /// </summary>
        [JsonProperty("lastEvaluatedKey")]
        public string LastEvaluatedKey { get; set; }
    }
}
