/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
namespace BrivoNex.Pages.Ingress {
    
    
    public partial class iOSDeviceSetupSettingsPage : global::Xamarin.Forms.ContentPage {
        
        public iOSDeviceSetupSettingsPage() {
            this.InitializeComponent();
        }
    }
}
