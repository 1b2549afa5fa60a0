/*
 * Builds the no-internet modal page from its compiled XAML, then keeps its content inside the iOS
 * safe area; other platforms ignore that setting.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetModalPage : ContentPage
    {
        public NoInternetModalPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
