/*
 * Code-behind for a Xamarin.Forms page that only loads its XAML layout.
 */
using Xamarin.Forms;

namespace BrivoNex.Pages.Ingress
{
    public partial class iOSDeviceSetupWizardPage : ContentPage
    {
        public iOSDeviceSetupWizardPage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
