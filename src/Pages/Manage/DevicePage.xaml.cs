/*
 * A Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// InitializeComponent builds the controls declared in the paired XAML.
        /// </summary>
        public DevicePage() => InitializeComponent();
    }
}
