// Stands in for the model CommonUserReturnParentOrganization of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The organisation of a user.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class CommonUserReturnParentOrganization
    {
        /// <summary>
        /// Creates an empty CommonUserReturnParentOrganization (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public CommonUserReturnParentOrganization()
        {
        }

        /// <summary>
        /// Id of the organisation.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Single sign-on address of the organisation.
        /// </summary>
        [JsonProperty("ssoUrl")]
        public string SsoUrl { get; set; }

        /// <summary>
        /// Plug-ins enabled for the organisation.
        /// </summary>
        [JsonProperty("enabledPluginTypes")]
        public Collection<PluginType> EnabledPluginTypes { get; set; }
    }
}
