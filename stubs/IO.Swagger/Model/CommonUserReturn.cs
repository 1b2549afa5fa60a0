// Stands in for the model CommonUserReturn of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The signed-in user (GET /user).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class CommonUserReturn
    {
        /// <summary>
        /// Creates an empty CommonUserReturn (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public CommonUserReturn()
        {
        }

        /// <summary>
        /// Account of the user.
        /// </summary>
        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        /// <summary>
        /// Email address of the user.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Organisation the user belongs to, or null.
        /// </summary>
        [JsonProperty("parentOrganization")]
        public CommonUserReturnParentOrganization ParentOrganization { get; set; }
    }
}
