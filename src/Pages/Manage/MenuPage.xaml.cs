/*
 * Sets up the menu page: keeps content inside the iOS safe area, hides the navigation bar and
 * paints a two-step grey gradient background. A "MenuLoaded" message makes it broadcast the app
 * version and bracketed build number.
 */
using System;
using FormsToolkit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using XFGloss;

namespace BrivoNex.Pages.Manage
{
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            // The gradient runs from the lighter grey at step 0 to the darker grey at step 1.
            Gradient bkgGradient = new Gradient()
            {
                Rotation = 0,
                Steps = new GradientStepCollection()
                {
                    new GradientStep(Color.FromHex("#7c7c7c"), 0),
                    new GradientStep(Color.FromHex("#5b5b5b"), 1),
                }
            };

            ContentPageGloss.SetBackgroundGradient(this, bkgGradient);

            // The payload x is ignored.
            MessagingService.Current.Subscribe("MenuLoaded", (x) =>
            {
                MessagingService.Current.SendMessage<string>("VersionUpdated", AppInfo.VersionString);
                // For example, a build string of "42" is sent as "(42)".
                MessagingService.Current.SendMessage<string>("BuildUpdated", "(" + AppInfo.BuildString + ")");
            });
        }
    }
}
