// Stands in for the model DeviceAuthenticateResponse of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Answer of POST /authenticate/device.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class DeviceAuthenticateResponse
    {
        /// <summary>
        /// Creates an empty DeviceAuthenticateResponse (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public DeviceAuthenticateResponse()
        {
        }

        /// <summary>
        /// Key of the device.
        /// </summary>
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }
    }
}
