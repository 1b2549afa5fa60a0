/*
 * Ties the list view's busy state to a boolean "HistoryLoaded" message, subscribing when the page
 * appears and unsubscribing when it disappears.
 */
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : ContentPage
    {
        public HistoryPage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            MessagingService.Current.Subscribe<bool>("HistoryLoaded", (e, loaded) =>
            {
                // A false payload shows the busy indicator and true hides it.
                listView.IsBusy = !loaded;
            });
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so each appearance adds one handler.
            MessagingService.Current.Unsubscribe<bool>("HistoryLoaded");
        }
    }
}
