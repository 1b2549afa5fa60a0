/*
 * Builds a ticket details page whose constructor loads its XAML layout, then sets a two-color
 * gradient as the page background using XFGloss.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFGloss;

namespace BrivoNex.Pages.Manage
{
    public partial class TicketDetailsPage : ContentPage
    {
        public TicketDetailsPage ()
        {
            InitializeComponent ();
            
            // Light gray at offset 0.0 fades to darker gray at offset 1.0, spanning the whole
            // page.
            ContentPageGloss.SetBackgroundGradient(this, new Gradient {
                Rotation = 0,
                Steps = new GradientStepCollection() {
                    new GradientStep (Color.FromHex ("#FAFAFA"), 0.0),
                    new GradientStep (Color.FromHex ("#757575"), 1.0)
                }
            });
        }
    }
}
