/*
 * Xamarin.Forms page whose layout comes from its XAML, compiled at build time; the constructor
 * only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage.Modals {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketDetailsWebViewPage : ContentPage {

        public TicketDetailsWebViewPage () {
            // Builds the controls declared in the XAML; without this call the page renders empty.
            InitializeComponent();  
        }

    }
}
