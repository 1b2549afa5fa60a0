/*
 * Links a device-with-group to the StackLayout that shows it.
 */
using Xamarin.Forms;

namespace BrivoNex.Models.Manage.Dashboard
{
    public class DisplayedDevice
    {
        public DeviceWithGroup Device { get; set; }
        public StackLayout DeviceView { get; set; }

    }
}
