/*
 * A modal shown when the network is unreachable. It closes itself when connectivity reports
 * internet access again, or when the user taps try again while access is available. On iOS, the
 * status bar shows white text on the Primary resource color while the modal is shown, and the
 * colors are reset when it is hidden.
 */
using System;
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class NoInternetModalPageModel : FreshBasePageModel
    {
        public string AppName
        {
            get => _appName;
            private set
            {
                if (string.Equals(_appName, value, StringComparison.Ordinal))
                    return;

                _appName = value;
                RaisePropertyChanged();
            }
        }

        public NoInternetModalPageModel(
            IAuthHelper authHelper,
            IDataFactory dataFactory,
            ISessionService session,
            IUserDialogs userDialogs
        )
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;
            AppName = "BrivoNex";
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Hides a loading indicator left by the page that pushed this modal, such as the
            // device selection spinner shown around its group load.
            _userDialogs.HideLoading();
            // Added in ViewIsAppearing and removed in ViewIsDisappearing, so only the modal on
            // the screen pops, and a closed modal pops nothing on a later change.
            _connectivityChanged = (sender, args) =>
            {
                if (args.NetworkAccess == NetworkAccess.Internet) {
                    _userDialogs.Toast("Internet connection restored");
                    CoreMethods.PopPageModel(modal: true, animate: false);
                }
            };
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            Connectivity.ConnectivityChanged += _connectivityChanged;

            if (Device.RuntimePlatform.Equals("iOS")) {
                Application.Current.Resources["StatusBarTextColor"] = Color.White;
                Application.Current.Resources["StatusBarBackgroundColor"] = Application.Current.Resources["Primary"];
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e) {
            base.ViewIsDisappearing(sender, e);
            Connectivity.ConnectivityChanged -= _connectivityChanged;
            // On iOS the text color goes back to the TextColor resource and the background to
            // white.
            if (Device.RuntimePlatform.Equals("iOS")) {
                Application.Current.Resources["StatusBarTextColor"] = Application.Current.Resources["TextColor"];
                Application.Current.Resources["StatusBarBackgroundColor"] = Color.White;
            }
        }

        public Command OnTryAgain {
            get => new Command(async () => {
                // Current access is checked first; without internet a toast is shown and the modal
                // stays open.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                    _userDialogs.Toast("No internet connection");
                    return;
                }
                
                // Any exception from the pop is caught and dropped, so tapping the command never
                // surfaces an error.
                try
                {
                    await CoreMethods.PopPageModel(modal: true, animate: false);
                }
                catch (Exception) { }
            });
        }

        #region Fields
        string _appName;
        EventHandler<ConnectivityChangedEventArgs> _connectivityChanged;
        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        IUserDialogs _userDialogs;
        ISessionService _session;

        #endregion Fields
    }
}
