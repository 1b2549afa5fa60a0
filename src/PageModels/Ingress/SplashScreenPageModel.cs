/*
 * Runs the lock screen that gates the app behind a four-digit PIN or a fingerprint. Init takes an
 * optional SplashScreenCallback that decides whether fingerprint is offered, whether a back button
 * shows, and what runs after unlocking. On its first appearance with internet access it prompts
 * for a fingerprint; otherwise the user taps digits, which fill four dot indicators and are
 * checked against the PIN stored under "UserManagementPIN". Either path ends in
 * _SuccessfulAuthentication, which sets a short-lived lockout flag, closes the screen and then
 * invokes the callback. On iOS it recolours the status bar while shown and restores it when
 * hidden.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Plugin.Fingerprint;
using BrivoNex.Helpers;
using BrivoNex.Models.Ingress;
using BrivoNex.Models.Manage;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Exception = System.Exception;

namespace BrivoNex.PageModels.Ingress
{
    public class SplashScreenPageModel : FreshBasePageModel
    {
        public const string AppName = "BrivoNex";

        bool _showPage;
        public bool ShowPage { get => _showPage; set { if (_showPage != value) { _showPage = value; RaisePropertyChanged(); } } }


        bool _allowFingerprint;
        public bool AllowFingerprint { get => _allowFingerprint; private set { if (_allowFingerprint != value) { _allowFingerprint = value; RaisePropertyChanged(); } } }

        bool _back;
        public bool Back { get => _back; private set { if (_back != value) { _back = value; RaisePropertyChanged(nameof(NoBackButton)); RaisePropertyChanged(); } } }
        public bool NoBackButton => !Back;


        /// <summary>
        /// One flag per PIN dot. Each drives a pair of Open/Closed bindings and is changed through
        /// _SetDot so that both notifications fire.
        /// </summary>
        bool _dotOne = false, _dotTwo = false, _dotThree = false, _dotFour = false;


        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        ISessionService _session;
        IUserDialogs _userDialogs;

        public bool PINStarted => _PINstarted;
        public bool ShowLogo => !_PINstarted;
        public string PIN { get => _PIN; set { if (!string.Equals(_PIN, value, StringComparison.Ordinal)) { _PIN = value; RaisePropertyChanged(); } } }
        public bool ShowDotOneOpen => !_dotOne;
        public bool ShowDotOneClosed => _dotOne;
        public bool ShowDotTwoOpen => !_dotTwo;
        public bool ShowDotTwoClosed => _dotTwo;
        public bool ShowDotThreeOpen => !_dotThree;
        public bool ShowDotThreeClosed => _dotThree;
        public bool ShowDotFourOpen => !_dotFour;
        public bool ShowDotFourClosed => _dotFour;

        string _tappedPIN;
        string _PIN = "";
        /// <summary>
        /// True while keypad entry is under way; ShowLogo is its inverse.
        /// </summary>
        bool _PINstarted;

        bool isFirstLoad = true;

        /// <summary>
        /// The default when Init gets no callback: nothing runs after unlock, fingerprint is
        /// allowed and no back button is shown.
        /// </summary>
        SplashScreenCallback _splashScreenCallback = new SplashScreenCallback()
        {
            Callback = () => { },
            AllowFingerprint = true,
            Back = false,
        };

        public SplashScreenPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            _dotOne = false;
            _dotTwo = false;
            _dotThree = false;
            _dotFour = false;
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = sessionService;
            _userDialogs = userDialogs;
            _PINstarted = false;
            PIN = "";
            _tappedPIN = "";
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // The match is on the type name text, so any type whose full name contains
            // SplashScreenCallback is accepted and then cast.
            if (initData != null && initData.GetType().ToString().Contains("SplashScreenCallback"))
            {
                _splashScreenCallback = (SplashScreenCallback)initData;
            }

            AllowFingerprint = _splashScreenCallback.AllowFingerprint;
            Back = _splashScreenCallback.Back;
        }

        public Command onCancelClicked => new Command(() =>
        {
            _authHelper.CloseSplashScreen(CoreMethods);
        });

        public Command onFingerprintClicked => new Command(async () =>
        {
            await RequireFingerprintAuthentication();
        });

        public Command onPINResetClicked => new Command(async () =>
        {
            await CoreMethods.PushPageModel<PINResetPageModel>(null, true);

        });

        /// <summary>
        /// Example: stored PIN 1234, taps 1, 2, 3, 5. Each tap appends a digit and closes the next
        /// dot. The typed text is compared with the stored PIN after every tap, not only at four
        /// digits. On the fourth tap entry is marked finished, then the mismatch reopens entry,
        /// clears all four dots, shows a toast and empties the buffer for a new try.
        /// </summary>
        public Command<string> OnNumberClicked => new Command<string>(async (num) =>
        {
            if (string.IsNullOrEmpty(num))
                return;

            _tappedPIN += num;

            if (!_PINstarted)
            {
                _TogglePinStarted(true);
            }

            _SetDot(_tappedPIN.Length, true);

            if (_tappedPIN.Length == 4)
            {
                _TogglePinStarted(false);
            }

            if (_tappedPIN.Equals(_session.GetValueByKey("UserManagementPIN")))
            {
                await _SuccessfulAuthentication();
            }
            else if (_tappedPIN.Length == 4)
            {
                _TogglePinStarted(true);
                for (var i = 1; i < 5; i++)
                {
                    _SetDot(i, false);
                }
                _userDialogs.Toast("PIN is incorrect", TimeSpan.FromSeconds(2));
                _tappedPIN = string.Empty;
            }

        });

        /// <summary>
        /// The index is the count of digits typed, 1 to 4; any other value falls to default and
        /// changes nothing.
        /// </summary>
        void _SetDot(int index, bool status)
        {
            switch (index)
            {
                case 1:
                    _dotOne = status;
                    RaisePropertyChanged(nameof(ShowDotOneOpen));
                    RaisePropertyChanged(nameof(ShowDotOneClosed));
                    break;
                case 2:
                    _dotTwo = status;
                    RaisePropertyChanged(nameof(ShowDotTwoOpen));
                    RaisePropertyChanged(nameof(ShowDotTwoClosed));
                    break;
                case 3:
                    _dotThree = status;
                    RaisePropertyChanged(nameof(ShowDotThreeOpen));
                    RaisePropertyChanged(nameof(ShowDotThreeClosed));
                    break;
                case 4:
                    _dotFour = status;
                    RaisePropertyChanged(nameof(ShowDotFourOpen));
                    RaisePropertyChanged(nameof(ShowDotFourClosed));
                    break;
                default:
                    // do nothing. this will result in no changes.
                    break;
            }

        }

        void _TogglePinStarted(bool started)
        {
            _PINstarted = started;
            RaisePropertyChanged(nameof(PINStarted));
            RaisePropertyChanged(nameof(ShowLogo));
        }

        /// <summary>
        /// Called from the fingerprint button and on first appearance. It returns at once when the
        /// callback disallowed fingerprint. A one-second delay comes before the prompt. A failed
        /// scan and any exception both end in the PIN hint instead of an error.
        /// </summary>
        public async Task RequireFingerprintAuthentication()
        {
            if (!AllowFingerprint)
                return;

            try
            {
                await Task.Delay(TimeSpan.FromSeconds(1));

                var results = await CrossFingerprint.Current.AuthenticateAsync("Place your finger on your phone's fingerprint reader.");

                if (results.Authenticated)
                {
                    await _SuccessfulAuthentication();
                }
                else
                {
                    await _ToastOnForeground();
                }

            }
            catch (Exception ex)
            {
                await _ToastOnForeground();
            }
        }

        /// <summary>
        /// The lockout entry expires after ten seconds. The callback runs only after
        /// CloseSplashScreen completes.
        /// </summary>
        async Task _SuccessfulAuthentication()
        {
            MonkeyCache.FileStore.Barrel.Current.Add("SplashScreenLockout", true, TimeSpan.FromSeconds(10));
            await _authHelper.CloseSplashScreen(CoreMethods);
            _splashScreenCallback.Callback();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Undoes the iOS status bar colours set in ViewIsAppearing.
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                Application.Current.Resources["StatusBarTextColor"] = Application.Current.Resources["TextColor"];
                Application.Current.Resources["StatusBarBackgroundColor"] = Color.White;
            }

        }

        /// <summary>
        /// Without internet, the no-internet modal is pushed and the method returns before
        /// isFirstLoad is cleared. The automatic fingerprint prompt therefore still happens on a
        /// later appearance that has a connection.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {

            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                Application.Current.Resources["StatusBarTextColor"] = Color.White;
                Application.Current.Resources["StatusBarBackgroundColor"] = Application.Current.Resources["Primary"];
            }
            
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true);
                return;
            }

            if (isFirstLoad)
            {
                //Do not call this function EVERY time the splashscreen appears.
                isFirstLoad = false;

                await RequireFingerprintAuthentication();

            }
        }

        /// <summary>
        /// GlobalVariables is resolved from the container on each call. The hint shows only while
        /// the app is in the foreground, after a one-second wait.
        /// </summary>
        async Task _ToastOnForeground()
        {
            var globalVariable = FreshIOC.Container.Resolve<GlobalVariables>();

            if (globalVariable.AppIsInForeground)
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
                _userDialogs.Toast("Enter your BrivoNex PIN.", TimeSpan.FromMilliseconds(700));
            }


        }


    }
}
