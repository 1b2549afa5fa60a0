/*
 * Splash page that hides the navigation bar on Android only and blocks the back button, so the
 * user cannot navigate away from it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Ingress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreenPage : ContentPage
    {
        public SplashScreenPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform.Equals("Android"))
                NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is never popped.
            return true;
        }
    }
}
