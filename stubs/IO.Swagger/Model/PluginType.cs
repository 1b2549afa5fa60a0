// Stands in for the model PluginType of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Plug-in enabled for an organisation.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PluginType
    {
        [EnumMember(Value = "support")]
        Support
    }
}
