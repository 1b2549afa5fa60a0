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

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _FocusEntry();
        }

        void _FocusEntry()
        {
            // Stops once the PIN field has focus. Otherwise it retries, waiting up to 1000 ms for
            // each nested attempt.
            if (PINEntry.IsFocused) return;
            PINEntry.Focus();
            Task.Run(() => {
                _FocusEntry();
            }).Wait(1000);
        }
    }
}
