/*
 * Builds a modal page from its compiled XAML, with no navigation bar and its content kept inside
 * the iOS safe area.
 */
using BrivoNex.Controls;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupSelectModalPage : ContentPage
	{
		public GroupSelectModalPage()
		{
			InitializeComponent();

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // Safe-area padding is an iOS-only platform setting, so other platforms ignore it.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
        
	}
}
