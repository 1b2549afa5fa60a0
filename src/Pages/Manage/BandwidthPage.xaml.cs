/*
 * Shows a page with a light vertical gradient background and passes the index picked in either of
 * two selection controls to other code through MessagingService, under the keys
 * "BandwidthIntervalUpdated" and "BandwidthDownUpChanged". On Android, a flag set in the
 * constructor drops the first interval selection event.
 */
using FormsToolkit;
using System.Runtime.CompilerServices;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BandwidthPage : ContentPage
    {
        private bool _isFirst;
        public BandwidthPage ()
		{
			InitializeComponent ();
            var background = new XFGloss.Gradient
            {
                Rotation = 0,
                Steps = {
                                new XFGloss.GradientStep(Color.FromHex("#F3F5F8"), 0),
                                new XFGloss.GradientStep(Color.FromHex("#FAFAFA"), .9),
                                new XFGloss.GradientStep(Color.White, .95),
                                new XFGloss.GradientStep(Color.White, 1)
                            }
            };


            // On Android the flag starts true, so the first interval change is dropped and later
            // ones are sent; on other platforms every change is sent.
            _isFirst = false;
            if (Device.RuntimePlatform == "Android")
            {
                _isFirst = true;
            }

            XFGloss.ContentPageGloss.SetBackgroundGradient(this, background);
        }

        private void Handle_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            if (!_isFirst)
            {
                MessagingService.Current.SendMessage<int>("BandwidthIntervalUpdated", e.Index);
            }
            else
            {
                _isFirst = false;
            }
        }

        private void Handle_UploadDownloadSelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            
            // This handler has no flag, so it sends every change, including the first.
            MessagingService.Current.SendMessage<int>("BandwidthDownUpChanged", e.Index);
        }
    }
}
