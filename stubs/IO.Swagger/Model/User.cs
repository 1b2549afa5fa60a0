// Stands in for the model User of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A user. Only its type name is used by the app.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class User
    {
        /// <summary>
        /// Creates an empty User (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public User()
        {
        }
    }
}
