/*
 * Builds a modal page from its compiled XAML, hiding the navigation bar and keeping content within
 * the iOS safe area.
 */
using System.Runtime.CompilerServices;
using BrivoNex.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSelectionModalPage : ContentPage
    {
        
        public DeviceSelectionModalPage() 
        {
            InitializeComponent();
            // This only takes effect when the page is shown inside a NavigationPage.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // This has no effect on other platforms.
            On<iOS>().SetUseSafeArea(true);
        }
        
    }
}
