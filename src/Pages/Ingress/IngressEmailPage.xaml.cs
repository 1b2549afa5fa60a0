/*
 * Email page that hides the navigation bar only on Android and runs the submit button's command
 * when entry completes.
 */
using Xamarin.Forms;

namespace BrivoNex.Pages.Ingress {
	public partial class IngressEmailPage : global::Xamarin.Forms.ContentPage {
		public IngressEmailPage() {
			InitializeComponent();
			if (Device.RuntimePlatform == "Android")
			{
				NavigationPage.SetHasNavigationBar(this, false);
			}
		}

		void Handle_Completed(object sender, System.EventArgs e)
		{
			// Runs the same command as tapping the submit button, with no parameter.
			submitEmailButton.Command.Execute(null);
		}
	}
}
