using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsToolkit;

namespace BrivoNex.Pages.Ingress
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PINSetupPage : ContentPage
	{
		public PINSetupPage()
		{
			InitializeComponent();

            // Both entries sit at the same bounds and only one is visible, so the other is
            // unfocused first to leave a single field holding the keyboard.
            MessagingService.Current.Subscribe("FocusFirstPINEntry", (e) => {
                ConfirmEntry.Unfocus();
                PINEntry.Focus();
            });
            MessagingService.Current.Subscribe("FocusSecondPINEntry", (e) => {
                PINEntry.Unfocus();
                ConfirmEntry.Focus();
            });
		}

        bool _shown;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _shown = true;
            _FocusEntry();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _shown = false;
        }

        void _FocusEntry()
        {
            // Stops once the PIN field has focus, is hidden (while confirming) or the page has left
            // the screen. Otherwise the main thread asks again a tenth of a second later.
            if (PINEntry.IsFocused || !PINEntry.IsVisible || !_shown) return;
            PINEntry.Focus();
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                _FocusEntry();
                return false;
            });
        }
    }
}
