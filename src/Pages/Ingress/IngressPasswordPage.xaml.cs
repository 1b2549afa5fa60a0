/*
 * Code-behind for a password page that builds its XAML layout, hides the navigation bar on Android
 * only, and sends a Completed event to the submit button's command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrivoNex.Pages.Ingress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IngressPasswordPage : ContentPage
    {
        public IngressPasswordPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }
        void Handle_Completed(object sender, EventArgs e)
        {
            // Runs the submit command with no parameter, so finishing input acts like tapping
            // submit.
            submitPasswordButton.Command.Execute(null);
        }
    }
}
