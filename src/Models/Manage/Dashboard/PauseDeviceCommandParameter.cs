/*
 * Command argument carrying a device id and its enabled flag.
 */
namespace BrivoNex.Models.Manage.Dashboard
{
    public class PauseDeviceCommandParameter
    {
        public string Id { get; set; }
        public bool Enabled { get; set; }
    }
}
