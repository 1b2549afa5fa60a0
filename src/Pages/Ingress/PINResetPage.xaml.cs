/*
 * Builds the PIN reset page from its compiled XAML, then keeps its content inside the iOS safe
 * area, clear of the notch.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Ingress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINResetPage : ContentPage
    {
        public PINResetPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
