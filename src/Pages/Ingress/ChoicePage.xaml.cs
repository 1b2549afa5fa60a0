/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its build-time-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Ingress
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoicePage : ContentPage
    {
        public ChoicePage()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
