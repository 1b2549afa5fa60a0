// Stands in for the model DomainGetResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of GET /domains/{domainName}.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class DomainGetResponse
    {
        /// <summary>
        /// Creates an empty DomainGetResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public DomainGetResponse()
        {
        }

        /// <summary>
        /// Title of the site.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Description of the site.
        /// </summary>
        [JsonProperty("metaDescription")]
        public string MetaDescription { get; set; }

        /// <summary>
        /// Whether the site is vulgar.
        /// </summary>
        [JsonProperty("vulgar")]
        public bool? Vulgar { get; set; }

        /// <summary>
        /// Why the site is vulgar.
        /// </summary>
        [JsonProperty("vulgarReasons")]
        public Collection<string> VulgarReasons { get; set; }
    }
}
