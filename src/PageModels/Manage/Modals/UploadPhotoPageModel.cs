/*
 * Drives a modal where the user picks a photo from the device library, shrinks it and hands it
 * back through the UploadPhotoCallback passed in Init. When the view appears, it makes sure
 * storage permission is granted and, on the first appearance only, opens the picker; the picked
 * file becomes the preview Image. Assigning a stream to SavedImage starts the submit command. That
 * command reads the stream back through FFImageLoading as PNG, resizes it to 200 by 200, gives the
 * result to the callback and closes the modal. The selecting and selected flags together decide
 * whether the empty-state prompt shows.
 */
using Acr.UserDialogs;
using FFImageLoading;
using FFImageLoading.Transformations;
using FreshMvvm;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using Xamarin.Forms;
using System.IO;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class UploadPhotoPageModel : FreshBasePageModel
    {
        private ImageSource image;
        /// <summary>
        /// _savedImage also raises a change for SavedImage, so the view hears of a change whichever
        /// of the two properties is assigned.
        /// </summary>
        private Stream _savedImage
        {
            get { return savedImage; }
            set
            {
                if (Equals(savedImage, value)) return;
                savedImage = value;
                RaisePropertyChanged(nameof(SavedImage));
                RaisePropertyChanged(nameof(_savedImage));
            }
        }

        public Stream SavedImage
        {
            get { return _savedImage; }
            set
            {
                // Assigning the same stream again does nothing, so it cannot start a second
                // submission.
                if (Equals(SavedImage, value)) return;
                _savedImage = value;
                // Execute starts the async lambda without waiting, so this setter returns before
                // the image is processed. The command ignores the parameter and reads the stream
                // back through SavedImage instead.
                OnImageSubmitted.Execute(value);
                RaisePropertyChanged(nameof(SavedImage));
            }
        }

        public ImageSource Image
        {
            get { return image; }
            set
            {
                if (Equals(image, value)) return;
                image = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        private bool hasSelectedAnImage;

        public bool HasSelectedAnImage
        {
            get { return hasSelectedAnImage; }
            set
            {
                if (hasSelectedAnImage == value) return;
                hasSelectedAnImage = value;
                RaisePropertyChanged(nameof(HasNotSelectedAnImage));
                RaisePropertyChanged(nameof(HasSelectedAnImage));
            }
        }

        public bool HasNotSelectedAnImage
        {
            // The prompt shows only when no image is chosen and no picker is open. This property
            // has no field, so both setters that feed it raise its change.
            get { return !HasSelectedAnImage && !_isSelectingImage; }
        }

        private string cancelButtonText;

        public string CancelButtonText
        {
            get { return cancelButtonText; }
            set
            {
                if (string.Equals(cancelButtonText, value, StringComparison.CurrentCulture)) return;
                cancelButtonText = value;
                RaisePropertyChanged(nameof(CancelButtonText));
            }
        }

        private string _imageFilePath;
        /// <summary>
        /// Keeps the picker from opening by itself again when the view appears a second time.
        /// </summary>
        private bool _isFirstLoad = true;
        private UploadPhotoCallback _UploadPhotoCallback { get; set; }

        private Stream savedImage;

        private bool _isSelectingImage
        {
            get { return isSelectingImage; }
            set
            {
                if (isSelectingImage == value) return;
                isSelectingImage = value;
                RaisePropertyChanged(nameof(HasNotSelectedAnImage));
                RaisePropertyChanged(nameof(_isSelectingImage));
            }
        }

        private bool isSelectingImage;
        private IAuthHelper _authHelper
        {
            get { return authHelper; }
            set
            {
                if (Equals(authHelper, value)) return;
                authHelper = value;
                RaisePropertyChanged(nameof(_authHelper));
            }
        }

        private IAuthHelper authHelper;
        private IDataFactory _dataFactory
        {
            get { return dataFactory; }
            set
            {
                if (Equals(dataFactory, value)) return;
                dataFactory = value;
                RaisePropertyChanged(nameof(_dataFactory));
            }
        }

        private IDataFactory dataFactory;
        private IUserDialogs _userDialogs
        {
            get { return userDialogs; }
            set
            {
                if (Equals(userDialogs, value)) return;
                userDialogs = value;
                RaisePropertyChanged(nameof(_userDialogs));
            }
        }

        private IUserDialogs userDialogs;

        public UploadPhotoPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;

            HasSelectedAnImage = false;

            
                // The string converts implicitly to a file ImageSource, so the placeholder shows
                // until a photo is picked.
                Image = "loading.png";
            
            
                _imageFilePath = "loading.png";
            
            
                CancelButtonText = "Cancel";
            
            
                _isSelectingImage = false;

        }

        public override void Init(object initData)
        {
            base.Init(initData);
            _UploadPhotoCallback = (UploadPhotoCallback) initData;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (storageStatus != PermissionStatus.Granted)
            {
                try
                {
                    // RequestPermissionsAsync returns a dictionary of results, and its Storage
                    // entry becomes the new status. If the request throws, an error alert shows
                    // and the status stays ungranted, so the media alert below appears as well.
                    storageStatus =
                        (await CrossPermissions.Current.RequestPermissionsAsync(new[] {Permission.Storage}))[
                            Permission.Storage];
                }
                catch (Exception ex)
                {
                    await _userDialogs.AlertAsync("Error!");
                }
            }

            if (storageStatus == PermissionStatus.Granted)
            {
                // Only the first appearance opens the picker automatically. Later appearances keep
                // the current selection on screen and wait for the select command.
                if (_isFirstLoad)
                {
                    _isFirstLoad = false;
                    await _selectImage();
                }
            }
            else
            {
                _userDialogs.Alert("Unable to access media.");
            }
        }

        public async Task OnSelectImageClicked(EventArgs e)
        {
            await _selectImage();
        }

        public Command OnCancel => new Command(() => { CoreMethods.PopPageModel(true, true); });

        public Command OnImageSubmitted => new Command(async () =>
        {
            _userDialogs.ShowLoading();
            try
            {
                // _getStream hands FFImageLoading whatever SavedImage holds, and AsPNGStreamAsync
                // re-encodes it as PNG before the resize.
                var pngStream = await ImageService.Instance
                    .LoadStream((token) => _getStream(token))
                    .AsPNGStreamAsync();

                // Resize Image to 200x200 pixels
                var reSizedBytes = await ImageResizer.ResizeImage(pngStream.StreamToByteArray(), 200, 200);

                // Callback and give the resulting image
                _UploadPhotoCallback.Callback(new MemoryStream(reSizedBytes));
                // The callback has already received the resized stream when the modal closes. A
                // failure anywhere earlier skips both steps and shows the toast instead.
                await CoreMethods.PopPageModel(true, true);
            }
            catch (Exception)
            {
                // Toast colors come from the ErrorColor and ErrorTextColor application resources,
                // converted from Xamarin colors to System.Drawing colors.
                _userDialogs.Toast(new ToastConfig("Something went wrong")
                {
                    Duration = TimeSpan.FromSeconds(1.5),
                    Position = ToastPosition.Top,
                    BackgroundColor = ((Xamarin.Forms.Color)Application.Current.Resources["ErrorColor"]).ConvertXamarinColorToSystemColor(),
                    MessageTextColor = ((Xamarin.Forms.Color)Application.Current.Resources["ErrorTextColor"]).ConvertXamarinColorToSystemColor()
                });
            }

            // Placed after the try/catch so the loading indicator is hidden on both success and
            // failure.
            _userDialogs.HideLoading();
        });

        private async Task<Stream> _getStream(CancellationToken token)
        {
            // note: this task.delay is here to hack around the tostream call. I'm not 100% sure why, but if we don't
            // do this absolutely nothing happens when we select a new image
            await Task.Delay(new TimeSpan(3));

            // new TimeSpan(3) above is three ticks, which is 300 nanoseconds, far below one
            // millisecond. The stream returned is whatever SavedImage holds at this point.
            return SavedImage;
        }

        private async Task _selectImage()
        {
            // A second select request while the picker is open returns at once, so only one picker
            // opens.
            if (_isSelectingImage) return;

            try
            {
                _isSelectingImage = true;
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    _userDialogs.Alert("Image selection not available", ":( No image selection available.", "OK");
                    await CoreMethods.PopPageModel(true, true);
                    return;
                }


                MediaFile file;

                file = await CrossMedia.Current.PickPhotoAsync();

                // A null file means the picker closed without a choice. The earlier Image and
                // HasSelectedAnImage stay as they were.
                if (file == null)
                {
                    _isSelectingImage = false;
                    return;
                }

                _imageFilePath = file.Path;
                // The factory asks the MediaFile for its stream whenever the image source loads,
                // rather than keeping one stream open.
                Image = ImageSource.FromStream(() => { return file.GetStream(); });

                // hide "Upload Photo!" text
                _isSelectingImage = false;
                HasSelectedAnImage = true;
            }
            catch (Exception ex)
            {
                // On any failure both flags drop to false, which brings the upload prompt back.
                _isSelectingImage = false;
                HasSelectedAnImage = false;
            }
        }

        /// <summary>
        /// A button-bound route into the same guarded selection as OnSelectImageClicked. As an
        /// async lambda inside Command, it is not awaited.
        /// </summary>
        public Command OnSelectImage => new Command(async () => await _selectImage());
    }
}
