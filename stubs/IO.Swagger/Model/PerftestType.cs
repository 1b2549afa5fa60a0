// Stands in for the model PerftestType of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Kind of a performance (speed) test.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PerftestType
    {
        [EnumMember(Value = "latency")]
        LATENCY,

        [EnumMember(Value = "upload")]
        UPLOAD,

        [EnumMember(Value = "download")]
        DOWNLOAD
    }
}
