#region Imports
// System Imports

// Xamarin Imports
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
#endregion

namespace BrivoNex.Pages.Manage.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeedTestSettingsPage : ContentPage
    {
        /// <summary>
        /// Builds the page with nothing beyond its XAML-defined content.
        /// </summary>
        public SpeedTestSettingsPage()
        {
            // Loads the compiled XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
