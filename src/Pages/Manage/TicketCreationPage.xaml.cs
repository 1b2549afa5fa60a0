/*
 * Code-behind for a page that builds its layout from XAML and then gives it a light grey gradient
 * background.
 */
using Acr.UserDialogs;

using FormsToolkit;

using FreshMvvm;

using IO.Swagger.Api;
using IO.Swagger.Client;

using Lottie.Forms;


using Xamarin.Forms;

using XFGloss;

namespace BrivoNex.Pages.Manage
{
    public partial class TicketCreationPage : ContentPage
    {
        public TicketCreationPage()
        {
            InitializeComponent();

            // The two steps blend from #FAFAFA at position 0 to the darker #E0E0E0 at position 1.
            ContentPageGloss.SetBackgroundGradient(this, new Gradient() { Rotation = 0, Steps = new GradientStepCollection() { new GradientStep(Color.FromHex("#FAFAFA"), 0), new GradientStep(Color.FromHex("#E0E0E0"), 1) } });

        }
    }
}
