/*
 * Shows a cropping view for a photo and passes the cropped JPEG to the page model's SavedImage.
 * Image picking is forwarded to the same model. Both paths cast BindingContext to
 * UploadPhotoPageModel, so that model must be set before either handler runs.
 */
using System;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Pages.Manage.Modals;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BrivoNex.Pages.Manage.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadPhotoPage : ContentPage
    {
        UploadPhotoPageModel _pageModelValue;

        /// <summary>
        /// Equal values are ignored, so OnPropertyChanged fires only on a real change.
        /// </summary>
        UploadPhotoPageModel _pageModel { get => _pageModelValue;
            set { if (Equals(_pageModelValue, value)) { return; } this._pageModelValue = value; OnPropertyChanged(); }
        }

        public UploadPhotoPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // On iOS this keeps the page content inside the safe area.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            SaveButton.Command = new Command(async (arg) =>
            {
                // Any exception from cropping or the assignment is shown as an alert rather than
                // escaping the async command.
                try
                {
                    var imageSource = await cropView.GetImageAsJpegAsync(90, 0, 0);
                    ((UploadPhotoPageModel)BindingContext).SavedImage = imageSource;
                }catch(Exception ex)
                {
                    await DisplayAlert("Error", ex.Message, "Ok");
                }
            });
        }

        void OnSelectImageClicked(System.Object sender, System.EventArgs e)
        {
            ((UploadPhotoPageModel)BindingContext).OnSelectImageClicked(e);
        }
    }
}
