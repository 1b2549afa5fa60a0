/*
 * Code-behind for a StackLayout subclass whose children are declared in XAML compiled at build
 * time.
 */
using FFImageLoading.Forms;
using FreshMvvm;
using Microsoft.AppCenter.Analytics;
using Plugin.Iconize;
using BrivoNex.Models;
using XFGloss;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoNavBar : StackLayout
    {
        public LogoNavBar()
        {
            // Loads the XAML-declared children into this layout; without this call the control
            // stays empty.
            InitializeComponent();
        }
    }
}
