/*
 * Sets up a page that opens with no navigation bar, shows the bar when a "DevicesPageHasNavBar"
 * message carries true, keeps content inside the iOS safe area and paints a grey-to-white gradient
 * background.
 */
using System;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage
{
	public partial class ConnectedDevicePage : ContentPage
    {
		public ConnectedDevicePage ()
		{
			InitializeComponent ();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            MessagingService.Current.Subscribe<bool>("DevicesPageHasNavBar", ((x, showNav) => {
                // A false value changes nothing, so once the bar is shown no message here hides it
                // again.
                if(showNav){
                    Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);
                }
            }));

            On<iOS>().SetUseSafeArea(true);
            // The stops blend from light grey at 0 to white at 0.95, so the last 5% is plain
            // white.
            XFGloss.ContentPageGloss.SetBackgroundGradient(this, new XFGloss.Gradient
            {
                Rotation = 0,
                Steps = new XFGloss.GradientStepCollection
                {
                    new XFGloss.GradientStep(Color.FromHex("#E0E0E0"), 0),
                    new XFGloss.GradientStep(Color.FromHex("#FAFAFA"), 0.9),
                    new XFGloss.GradientStep(Color.White, 0.95),
                    new XFGloss.GradientStep(Color.White, 1),
                }
            });
        }
	}
}
