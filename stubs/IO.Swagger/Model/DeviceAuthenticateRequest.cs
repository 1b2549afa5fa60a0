// Stands in for the model DeviceAuthenticateRequest of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Body of POST /authenticate/device.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public partial class DeviceAuthenticateRequest
    {
        /// <summary>
        /// Creates an empty DeviceAuthenticateRequest (used when reading JSON).
        /// </summary>
        [JsonConstructor]
        public DeviceAuthenticateRequest()
        {
        }

        /// <summary>
        /// Creates a DeviceAuthenticateRequest with the given values.
        /// </summary>
        public DeviceAuthenticateRequest(Collection<string> macs = null)
        {
            Macs = macs;
        }

        /// <summary>
        /// MAC addresses of the device.
        /// </summary>
        [JsonProperty("macs")]
        public Collection<string> Macs { get; set; }
    }
}
