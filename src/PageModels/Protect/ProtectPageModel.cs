/*
 * Backs a Xamarin.Forms page with two switches: one starts and stops a VPN tunnel and one turns
 * tamper prevention on or off. Both states are stored in the session store as "True" or "False"
 * strings under "VPNStatus" and "TamperProtectionStatus". Init and ViewIsAppearing read those keys
 * into the backing fields and raise change notifications so the bound switches show the stored
 * state. A user toggle does not write the field; it runs a handler, and the field changes only in
 * the splash screen callback or in the TunnelManager result callback.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.PageModels.Manage;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Protect
{
    public class ProtectPageModel : FreshMvvm.FreshBasePageModel
    {
        #region Attributes

        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        ISessionService _session;
        IUserDialogs _userDialogs;

        bool _isProtectEnabled;
        bool _isTamperPreventionEnabled;
        /// <summary>
        /// Set from the navigation data in Init and never cleared afterwards. It skips MAC
        /// registration when enabling protection and is a condition for showing the manage button.
        /// </summary>
        bool _protectOnlyMode;

        bool _loaded;
        bool _allowProtect;
        bool _showManageButton;
        Color _descriptionColor;
        string _appName;

        #endregion

        #region Properties

        public bool Loaded {
            get => _loaded;
            set {
                if (_loaded == value)
                    return;
                _loaded = value;
                RaisePropertyChanged(nameof(Loaded));
            }
        }
        /// <summary>
        /// DontAllowProtect is computed from this value and has no setter, so its change is raised
        /// here as well.
        /// </summary>
        public bool AllowProtect {
            get => _allowProtect;
            set {
                if (_allowProtect == value)
                    return;
                _allowProtect = value;
                RaisePropertyChanged(nameof(DontAllowProtect));
                RaisePropertyChanged(nameof(AllowProtect));
            }
        }

        public bool DontAllowProtect => !AllowProtect;

        public bool ShowManageButton {
            get => _showManageButton;
            set {
                if (_showManageButton == value)
                    return;
                _showManageButton = value;
                RaisePropertyChanged(nameof(ShowManageButton));
            }
        }

        public Color DescriptionColor {
            get => _descriptionColor;
            private set {
                if (_descriptionColor == value)
                    return;
                _descriptionColor = value;
                RaisePropertyChanged(nameof(DescriptionColor));
            }
        }
        public string AppName {
            get => _appName;
            private set {
                if (string.Equals(_appName, value, StringComparison.Ordinal))
                    return;
                _appName = value;
                RaisePropertyChanged(nameof(AppName));
            }
        }

        #endregion

        #region xaml Bindings

        /// <summary>
        /// The setter never stores the value. It starts _onProtectEnabledChanged without awaiting
        /// it, then raises the change at once. The switch therefore re-reads the old field value
        /// until the handler or the tunnel callback updates it.
        /// </summary>
        public bool ProtectEnabled {  // Must be bool.. bad things happen when status changes and the view switch updates if this isn't a bool
            get => _isProtectEnabled;
            set {
                if (_isProtectEnabled == value)
                    return;
                _ = _onProtectEnabledChanged(value);
                RaisePropertyChanged(nameof(ProtectEnabled));
            }
        }
        /// <summary>
        /// As with ProtectEnabled, the raise shows the unchanged field until the splash screen
        /// callback in _onTamperPreventionChanged stores the new value.
        /// </summary>
        public bool TamperPreventionEnabled {  // Must be bool.. bad things happen when status changes and the view switch updates if this isn't a bool
            get => _isTamperPreventionEnabled;
            set {
                if (_isTamperPreventionEnabled == value)
                    return;
                _onTamperPreventionChanged(value); // cant await it in a seter...
                RaisePropertyChanged(nameof(TamperPreventionEnabled));
            }
        }
        #endregion

        /// <summary>
        /// initData is unboxed to bool, so it must be a boxed bool; null or another type throws.
        /// The TryParse calls write the fields directly, which bypasses the setters and their
        /// handlers. A missing or unparseable key reads as false.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            // This is used to let this view know if its showing for Protect mode only
            if ((bool)initData)
                _protectOnlyMode = true;

            // Set Ui Data
            bool.TryParse(_session.GetValueByKey("TamperProtectionStatus"),out _isTamperPreventionEnabled);
            RaisePropertyChanged(nameof(TamperPreventionEnabled));
            // Shown only in protect-only mode while tamper prevention is off. For example,
            // protect-only true with a stored "False" shows the button.
            ShowManageButton = _protectOnlyMode && !_isTamperPreventionEnabled;

            DescriptionColor = Color.FromHex("#484848");
            var protect = _session.GetValueByKey("VPNStatus");
            bool.TryParse(protect, out _isProtectEnabled);
            RaisePropertyChanged(nameof(ProtectEnabled));
            // Loaded stays false until ViewIsAppearing completes its refresh; it is set before the
            // await, so a refresh that completes first is not undone.
            Loaded = false;
            // AppName is assigned only after the entitlement check returns.
            AllowProtect = await Entitlements.AllowProtectAsync();
            AppName = "BrivoNex";
        }

        /// <summary>
        /// Init uses _session right away, so these fields must be set before navigation calls Init.
        /// </summary>
        public ProtectPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs, ISessionService session)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;
        }

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            // The stored state is read into the field, not through ProtectEnabled, so no enable or
            // disable handler runs.
            bool.TryParse(_session.GetValueByKey("VPNStatus"), out _isProtectEnabled);
            AllowProtect = await Entitlements.AllowProtectAsync();

            // The tunnel is queried only when the stored state says protection is on. It is
            // restarted only if the entitlement still allows it.
            if (ProtectEnabled && !await TunnelManager.IsRunning() && AllowProtect)  // if protect was enabled, but it just came back, something else shut it off...restart the tunnel
            {
                if (await _authHelper.IsAuthorizedForProtect())
                    TunnelManager.Start(new TunnelManager.StartResultReceiver(ok => { }));
                else {
                    // This goes through the setter, so _onProtectEnabledChanged(false) runs
                    // unawaited. If tamper prevention is on, it only shows the alert. Otherwise it
                    // clears the field and the session and stops the tunnel if it is running. The
                    // next line writes "False" in both cases.
                    ProtectEnabled = false;
                    _session.SetStringValueByKey("VPNStatus", bool.FalseString);
                }
            }

            RaisePropertyChanged(nameof(ProtectEnabled));
            var tamperProtection = _session.GetValueByKey("TamperProtectionStatus");
            bool.TryParse(tamperProtection, out _isTamperPreventionEnabled);
            RaisePropertyChanged(nameof(TamperPreventionEnabled));
            // Set last, after every await, so Loaded is true only once the refresh has finished.
            Loaded = true;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // The next appearance shows the page as not loaded until ViewIsAppearing completes
            // again.
            Loaded = false;
        }

        #region Commands

        /// <summary>
        /// The getter builds a new Command on each read.
        /// </summary>
        public Command OnManageButtonClicked => new Command(() =>
        {
            _authHelper.Logout(true);
        });


        /// <summary>
        /// Opens the portal's /auth page with an auto-auth script injected and /user/plus?hn=true
        /// as the redirect. Exceptions thrown while building or pushing the page are swallowed.
        /// </summary>
        public Command OnUpgradeButtonPushed => new Command(() => {
            try {
                var redirectURI = LocalSettings.PortalURL + "/user/plus?hn=true";
                CoreMethods.PushPageModel<BrowserPageModel>(new WebSettings { Source = LocalSettings.PortalURL+"/auth", InjectionJS = Tools.CreateAutoAuth(), RedirectUrl = redirectURI }, false, true);
            } catch (Exception e) { }
        });
        #endregion

        /// <summary>
        /// Nothing is stored until the auth helper's splash screen invokes the callback. If the
        /// callback never runs, the switch keeps showing the old value.
        /// </summary>
        void _onTamperPreventionChanged(bool enabled)
        {
            var splashScreenCallbackData = new SplashScreenCallback
            {
                Callback = new Action(() => {
                    _session.SetStringValueByKey("TamperProtectionStatus", enabled.ToString());
                    _isTamperPreventionEnabled = enabled;
                    // Recomputed because the button depends on the tamper state.
                    ShowManageButton = _protectOnlyMode && !_isTamperPreventionEnabled;
                    RaisePropertyChanged(nameof(TamperPreventionEnabled));
                }),
                AllowFingerprint = false, Back = true
            };

            _authHelper.SplashScreen(CoreMethods, splashScreenCallbackData);
        }

        async Task _onProtectEnabledChanged(bool val)
        {
            // Disabling protection is refused while tamper prevention is on. The field is
            // untouched, so the switch stays on after the setter's raise.
            if (TamperPreventionEnabled && !val)
            {
                await _userDialogs.AlertAsync("You must disable tamper protection before you can manage protection.", null, "Okay");
                return;
            }

            if (val)
            {
                _userDialogs.ShowLoading();

                try {
                    //register this device and acquire a mac if not in protect mode
                    if (!_protectOnlyMode && ! await _authHelper.IsAuthorizedForProtect())
                        await DeviceSetupHelper.RegisterMAC(CoreMethods, _session, _authHelper, _dataFactory, false);

                    // Hidden before Start because the start outcome arrives later through the
                    // callback.
                    _userDialogs.HideLoading();

                    // A failed start stores false in the field and the session, which turns the
                    // switch back off.
                    TunnelManager.Start(new TunnelManager.StartResultReceiver(success => {
                        _isProtectEnabled = success;
                        RaisePropertyChanged(nameof(ProtectEnabled));
                        _session.SetStringValueByKey("VPNStatus", success.ToString());
                    })); // async call, could break out the error from it
                } catch (Exception e)
                {
                    _userDialogs.HideLoading();
                    var toastConfig = new ToastConfig("There was an error starting Protect mode.");
                    toastConfig.BackgroundColor = Tools.ConvertXamarinColorToSystemColor((Color)Application.Current.Resources["ErrorColor"]);
                    _userDialogs.Toast(toastConfig);
                }
            }
            else {
                try {
                    // The field and the session are cleared before the tunnel is stopped. If
                    // stopping throws, the stored state is already off and only the toast follows.
                    _isProtectEnabled = false;
                    RaisePropertyChanged(nameof(ProtectEnabled));
                    _session.SetStringValueByKey("VPNStatus", bool.FalseString);
                    if (await TunnelManager.IsRunning())
                        TunnelManager.Stop();
                } catch (Exception e) {
                    var toastConfig = new ToastConfig("There was an error stopping Protect mode.");
                    toastConfig.BackgroundColor = Tools.ConvertXamarinColorToSystemColor((Color)Application.Current.Resources["ErrorColor"]);
                    _userDialogs.Toast(toastConfig);
                }
            }
        }
    }
}
