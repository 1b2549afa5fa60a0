/*
 * Builds a XAML-defined modal page and paints its background with an XFGloss two-color gradient
 * instead of a flat color.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFGloss;

namespace BrivoNex.Pages.Manage.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketReplyPage : ContentPage
    {
        public TicketReplyPage()
        {
            InitializeComponent();

            // The gradient runs from near-white at offset 0 to mid-grey at offset 1, so these two
            // steps span the whole page.
            ContentPageGloss.SetBackgroundGradient(this, new Gradient
            {
                Rotation = 0,
                Steps = new GradientStepCollection
                {
                    new GradientStep(Color.FromHex("#FAFAFA"), 0),
                    new GradientStep(Color.FromHex("#757575"), 1),
                }
            });
        }
    }
}
