// Stands in for the model TicketStatus of the generated client of the cloud API (IO.Swagger.Model),
// written from its callers in the app: only the members the app uses.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// State of a support ticket.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TicketStatus
    {
        [EnumMember(Value = "open")]
        OPEN,

        [EnumMember(Value = "closed")]
        CLOSED,

        // The names the ticket list's XAML triggers compare Status with.
        Open = OPEN,
        Closed = CLOSED
    }
}
