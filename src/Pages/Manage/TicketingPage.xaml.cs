/*
 * Builds the page from its compiled XAML, then gives it a two-step XFGloss background gradient
 * running from #FAFAFA at position 0.0 to #E0E0E0 at 1.0.
 */
using BrivoNex.Models;
using BrivoNex.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketingPage : ContentPage
    {
        public TicketingPage()
        {
            // The XAML is loaded before the gradient is attached.
            InitializeComponent();
            var gradient = new XFGloss.Gradient
            {
                Steps = new XFGloss.GradientStepCollection
                {
                    new XFGloss.GradientStep(Color.FromHex("#FAFAFA"), 0.0),
                    new XFGloss.GradientStep(Color.FromHex("#E0E0E0"), 1.0)
                },
                Rotation = 0
            };
            // Sets the gradient as an XFGloss attached property on this page.
            XFGloss.ContentPageGloss.SetBackgroundGradient(this, gradient);
        }
    }
}
