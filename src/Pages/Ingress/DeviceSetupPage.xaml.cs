/*
 * Xamarin.Forms page that builds its content from XAML via InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Ingress
{
    public partial class DeviceSetupPage : ContentPage
    {
        public DeviceSetupPage()
        {
            InitializeComponent();
        }
    }
}
