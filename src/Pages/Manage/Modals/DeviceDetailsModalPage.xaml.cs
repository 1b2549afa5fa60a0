/*
 * Code-behind for a compiled XAML page whose only logic loads its markup on construction.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceDetailsModalPage : ContentPage
    {
        public DeviceDetailsModalPage()
        {
            // Creates the controls declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }
    }
}
