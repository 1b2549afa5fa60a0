// Stands in for the model PerftestStatus of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// State of a performance (speed) test.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PerftestStatus
    {
        [EnumMember(Value = "in_progress")]
        In_progress,

        [EnumMember(Value = "done")]
        DONE
    }
}
