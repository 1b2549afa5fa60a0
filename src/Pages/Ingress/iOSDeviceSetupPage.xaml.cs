/*
 * Xamarin.Forms page code-behind whose content comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Ingress
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class iOSDeviceSetupPage : ContentPage
    {
        public iOSDeviceSetupPage()
        {
            // Builds the XAML-declared controls; they are null until this runs.
            InitializeComponent();
        }
    }
}
