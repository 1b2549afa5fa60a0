/*
 * Xamarin.Forms page with build-time compiled XAML; its constructor only loads that markup.
 */
namespace BrivoNex.Pages.Manage.Modals {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class VisitPage : global::Xamarin.Forms.ContentPage {
        
        public VisitPage() {
            // Builds the controls declared in the page's XAML; without this call the page stays
            // empty.
            this.InitializeComponent();
        }
    }
}
