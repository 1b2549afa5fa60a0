// Stands in for the model AccountsPerftestSettingsInterval of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// How often a scheduled performance test runs.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AccountsPerftestSettingsInterval
    {
        [EnumMember(Value = "monthly")]
        Monthly,

        [EnumMember(Value = "4xdaily")]
        _4xDaily,

        [EnumMember(Value = "daily")]
        Daily,

        [EnumMember(Value = "weekly")]
        Weekly,

        [EnumMember(Value = "week")]
        WEEK,

        [EnumMember(Value = "saturday")]
        Saturday
    }
}
