/*
 * Drives a menu page. Each time the page appears, it loads the cached user from the session,
 * rebuilds AppMenuItems and links version and build messages to bindable properties. Each menu
 * item carries its own Command, which calls a private _Goto method. That method either pushes a
 * page model through FreshMvvm's CoreMethods or switches tab. MenuItemSelectedCommand reaches most
 * of the same targets by string id. Loaded acts as a shared ready flag: it is false while loading
 * or while a browser-backed page is being opened, and true once the menu can be used.
 */
using FreshMvvm;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using BrivoNex.Services;

namespace BrivoNex.PageModels.Manage
{
    using Acr.UserDialogs;
    using FormsToolkit;
    using IO.Swagger.Model;
    using Xamarin.Forms;

    using BrivoNex.Helpers;
    using BrivoNex.Services;
    using BrivoNex.Models.Manage;
    using BrivoNex.Navigation;

    /// <summary>
    /// Menu page model.
    /// </summary>
    public class MenuPageModel : FreshBasePageModel
    {
        #region Fields
        private ICommand _menuItemSelectedCommand;
        private ObservableCollection<AppMenuItem> _appMenuItems;
        private string _emailAddress;
        private string _version;
        private string _build;
        private bool _loaded;
        /// <summary>
        /// Backing store for _userInfo, filled by loadStuff; _GotoBilling reads the account and
        /// parent organization ids from it.
        /// </summary>
        private CommonUserReturn _currentUser;

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private ISessionService _session;
        #endregion

        #region Properties
        /// <summary>
        /// Routes a string id through MenuItemSelected, as an alternative to each item's own
        /// OnSelected command.
        /// </summary>
        public ICommand MenuItemSelectedCommand
        {
            get { return _menuItemSelectedCommand; }
            private set
            {
                // The equality guard means assigning the same value again raises no
                // PropertyChanged, so bindings do not refresh needlessly.
                if (Equals(_menuItemSelectedCommand, value))
                    return;

                _menuItemSelectedCommand = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<AppMenuItem> AppMenuItems
        {
            get { return _appMenuItems; }
            private set
            {
                if (Equals(_appMenuItems, value))
                    return;

                _appMenuItems = value;
                RaisePropertyChanged();
            }
        }

        public string EmailAddress
        {
            get { return _emailAddress; }
            private set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new value
                // and notifies the view.
                if (string.Equals(_emailAddress, value, StringComparison.Ordinal))
                    return;

                _emailAddress = value;
                RaisePropertyChanged();
            }
        }

        public string Version
        {
            get { return _version; }
            private set
            {
                if (string.Equals(_version, value, StringComparison.Ordinal))
                    return;

                _version = value;
                RaisePropertyChanged();
            }
        }

        public string Build
        {
            get { return _build; }
            private set
            {
                if (string.Equals(_build, value, StringComparison.Ordinal))
                    return;

                _build = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// False while the menu is loading or a browser page is being opened. ViewIsAppearing and
        /// loadStuff set it back to true.
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
            private set
            {
                if (_loaded == value)
                    return;

                _loaded = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A private property that still goes through the same guard-and-notify path as the public
        /// ones.
        /// </summary>
        private CommonUserReturn _userInfo
        {
            get { return this._currentUser; }
            set
            {
                if (Equals(this._currentUser, value))
                    return;

                this._currentUser = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:BrivoNex.PageModels.Manage.MenuPageModel" /> class.
        /// </summary>
        public MenuPageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs, ISessionService session)
        {
            this._authHelper = authHelper;
            this._dataFactory = dataFactory;
            this._userDialogs = userDialogs;
            this._session = session;

            this.MenuItemSelectedCommand = new Command<string>(this.MenuItemSelected);
            // Starts empty rather than null, so ViewIsAppearing can call Clear on the first
            // appearance.
            this.AppMenuItems = new ObservableCollection<AppMenuItem>();
            // Starts as an empty string, so a binding shows nothing instead of null until
            // loadStuff sets the user's email.
            this.EmailAddress = "";
            this.Loaded = false;
        }
        #endregion

        #region Lifecycle
        public override void Init(object initData)
        {
            base.Init(initData);
        }
        #endregion

        #region Methods
        private async Task loadStuff()
        {
            // Load cached
            CommonUserReturn userInfo;
            try
            {
                // The second argument is evaluated on every call, whatever the cache holds under
                // "User"; GetCachedAsync decides which result to return.
                userInfo = await this._session.GetCachedAsync<CommonUserReturn>("User", this._dataFactory.GetAuthenticatedUser());
            }
            catch (Exception e)
            {
                // On failure it shows an alert and returns early, leaving _userInfo, EmailAddress
                // and Loaded unchanged; ViewIsAppearing still goes on to build the menu
                // afterwards.
                await this.CoreMethods.DisplayAlert("User Load Failed", "Error", "OK");
                return;
            }

            this._userInfo = userInfo;
            this.EmailAddress = userInfo.Email;

            // Set here as well as at the end of ViewIsAppearing, so the email can show before the
            // menu list is complete.
            this.Loaded = true;
        }

        void MenuItemSelected(string selection)
        {
            // Ids match the ones given to AppMenuItem in ViewIsAppearing. An unmatched string
            // falls through and does nothing.
            switch (selection)
            {
                case "Logout":
                    _authHelper.Logout(true);
                    break;

                /* App Functions*/
                case "Protect":
                    // Task-returning targets such as _GotoDevices are not awaited here, so this
                    // method returns before their navigation completes.
                    _GotoProtect();
                    break;
                case "History":
                    _GotoHistory();
                    break;

                case "Network":
                    _GotoNetwork();
                    break;
                case "OpenSource":
                    _GotoOpenSource();
                    break;
                case "Settings":
                    _GotoSettings();
                    break;
                case "SpeedTest":
                    _GotoSpeedTest();
                    break;

                case "Devices":
                    _GotoDevices();
                    break;
                case "Limits":
                    _GotoLimits();
                    break;

                case "Billing":
                    _GotoBilling();
                    break;
                case "Support":
                    _GotoSupport();
                    break;
            }
        }

        void _GotoHistory()
        {
            // History
            this.CoreMethods.PushPageModel<HistoryPageModel>();
        }

        void _GotoSettings()
        {
            // Settings
            this.CoreMethods.PushPageModel<SettingsPageModel>();
        }

        void _GotoSpeedTest()
        {
            // Speed test
            this.CoreMethods.PushPageModel<SpeedTestPageModel>();
        }

        void _GotoBandwidth()
        {
            // Bandwidth
            this.CoreMethods.PushPageModel<BandwidthPageModel>();
        }

        void _GotoSupport()
        {
            // Support
            this.CoreMethods.PushPageModel<TicketingPageModel>();
        }

        async Task _GotoDevices()
        {
            // Switches the selected tab rather than pushing a page model onto the stack.
            await BrivoNex.Navigation.RLNavigation.SwitchSelectedTab(2);
        }

        void _GotoOpenSource()
        {
            // A fixed static page, so no auto-auth script and no redirect are needed.
            var URL = "https://static.example/App/OpenSourceAttributions.html";

            var settings = new WebSettings
            {
                Source = URL,
                InjectionJS = null,
                RedirectUrl = null
            };

            this.CoreMethods.PushPageModel<BrowserPageModel>(settings);
        }

        void _GotoLimits()
        {
            // Cleared before the browser is opened and restored only in the catch. On success it
            // stays false until the next ViewIsAppearing sets it to true.
            Loaded = false;
            try
            {
                // The browser first loads the portal's auth page with the auto-auth script, then
                // moves to the redirect. For a portal base X it starts at X/auth and ends at
                // X/user/limits?hn=true.
                var redirectUrl = $"{LocalSettings.PortalURL}/user/limits?hn=true";

                var settings = new WebSettings
                {
                    Source = LocalSettings.PortalURL + "/auth",
                    InjectionJS = Tools.CreateAutoAuth(),
                    RedirectUrl = redirectUrl
                };

                this.CoreMethods.PushPageModel<BrowserPageModel>(settings);
            } catch(Exception e)
            {
                Loaded = true;
            }
        }

        async Task _GotoBilling()
        {
            Loaded = false;
            try { 
                // Needs _userInfo with a parent organization. If either is null, or the SSO call
                // fails, the catch sets Loaded back to true. The "AppMenu" string is passed
                // through as given.
                var ssoPairing = await this._dataFactory.GetOrgSSOAsync(_userInfo.AccountId, _userInfo.ParentOrganization.Id, "AppMenu");
                var billingUrl = ssoPairing.Url;

                await this.CoreMethods.PushPageModel<BrowserPageModel>(new WebSettings
                {
                    Source = billingUrl,
                    InjectionJS = null,
                    RedirectUrl = null
                });
            } catch(Exception e)
            {
                Loaded = true;
            }
        }

        void _GotoProtect()
        {
            // Protect
            this.CoreMethods.PushPageModel<BrivoNex.PageModels.Protect.ProtectPageModel>(false);
        }

        async Task _GotoNetwork()
        {
            // Opens the speed test settings page model, not a network page model.
            await this.CoreMethods.PushPageModel<BrivoNex.PageModels.Manage.Modals.SpeedTestSettingsPageModel>();
        }
        #endregion

        #region Events
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            // The list is rebuilt on every appearance, so it is cleared first to avoid duplicate
            // items.
            this.AppMenuItems.Clear();

            // Awaited before the flags are read, because the ssoEnabled and supportEnabled checks
            // depend on _userInfo.
            await this.loadStuff();

            // Check menus
            var speedTestsEnabled = false;
            var bandwidthEnabled = false;
            var supportEnabled = false;
            // _userInfo may still be null if the cached load failed, so the null-conditional chain
            // leaves ssoEnabled false in that case.
            var ssoEnabled = !String.IsNullOrEmpty(this._userInfo?.ParentOrganization?.SsoUrl);

            // Each flag has its own session key, written by the Dashboard. TryParse leaves the flag
            // false when the key is absent or not "true"/"false" (case-insensitive).
            bool.TryParse(this._session.GetValueByKey(StorageKeys.AllowSpeedTestPage), out speedTestsEnabled);
            bool.TryParse(this._session.GetValueByKey(StorageKeys.AllowBandwidthPage), out bandwidthEnabled);

            // Support is offered only when the parent organization lists PluginType.Support among
            // its enabled plugin types.
            if (this._userInfo?.ParentOrganization != null && this._userInfo.ParentOrganization.EnabledPluginTypes != null && this._userInfo.ParentOrganization.EnabledPluginTypes.Contains(PluginType.Support))
            {
                supportEnabled = true;
            }

            // Build Menu Options - APP
            this.AppMenuItems.Add(new AppMenuItem("Protect", "Protect", new Command(this._GotoProtect), "more_protection.png"));
            this.AppMenuItems.Add(new AppMenuItem("History", "Browsing History", new Command(this._GotoHistory), "more_browsinghistory.png"));

            // Command takes an Action, so methods that return a Task are wrapped in an async
            // lambda.
            this.AppMenuItems.Add(new AppMenuItem("Devices", "Devices", new Command(async() => await this._GotoDevices()), "more_devices.png"));

            this.AppMenuItems.Add(new AppMenuItem("Limits", "Limits", new Command(this._GotoLimits), "more_limits.png"));

            if (speedTestsEnabled)
            {
                this.AppMenuItems.Add(new AppMenuItem("SpeedTest", "Speed Test", new Command(this._GotoSpeedTest), "more_speedtest.png"));
            }

            if (bandwidthEnabled)
            {
                this.AppMenuItems.Add(new AppMenuItem("Bandwidth", "Bandwidth", new Command(this._GotoBandwidth), "more_bandwidth.png"));
            }

            if (ssoEnabled)
            {
                // Shown only when the organization has an SSO URL, which is what _GotoBilling's
                // SSO lookup relies on.
                this.AppMenuItems.Add(new AppMenuItem("Billing", "Manage Account", new Command(async () => await this._GotoBilling()), "more_billing.png"));
            }

            if (supportEnabled)
            {
                this.AppMenuItems.Add(new AppMenuItem("Support", "Support", new Command(async () => {  this._GotoSupport();  }), "more_support.png"));
            }

            this.AppMenuItems.Add(new AppMenuItem("Network", "Network", new Command(async () => await this._GotoNetwork()), "more_network.png"));
            this.AppMenuItems.Add(new AppMenuItem("Settings", "Settings", new Command(this._GotoSettings), "more_settings.png"));

            // The handler assigns the message payload to Version; the property's guard ignores a
            // repeated identical value.
            MessagingService.Current.Subscribe<string>("VersionUpdated", (x, version) =>
            {
                this.Version = version;
            });

            MessagingService.Current.Subscribe<string>("BuildUpdated", (x, build) =>
            {
                this.Build = build;
            });
            // Sent after both subscriptions exist, so a VersionUpdated or BuildUpdated message
            // published in reaction to it reaches the handlers above.
            MessagingService.Current.SendMessage("MenuLoaded");

            // Set to true only after every item has been added, so the view sees a complete list.
            this.Loaded = true;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Paired with the subscriptions made in ViewIsAppearing, so the handlers stop updating
            // this page model while it is hidden.
            MessagingService.Current.Unsubscribe<string>("VersionUpdated");
            MessagingService.Current.Unsubscribe<string>("BuildUpdated");
        }
        #endregion
    }

    /// <summary>
    /// Menu item.
    /// </summary>
    public class AppMenuItem
    {
        #region Properties
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id
        {
            // Uses the same strings MenuItemSelected switches on.
            get;
            // The private setters mean an item cannot change after it is built; the menu is
            // changed by replacing its items, not editing them.
            private set;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the on selected.
        /// </summary>
        /// <value>The on selected.</value>
        public Command OnSelected
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon
        {
            get;
            private set;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="T:BrivoNex.PageModels.Manage.AppMenuItem" /> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="text">Text.</param>
        /// <param name="selected">Selected.</param>
        /// <param name="icon">Icon.</param>
        public AppMenuItem(string id, string text, Command selected, string icon = null)
        {
            // The icon is optional and stays null when the caller leaves it out.
            this.Id = id;
            this.Text = text;
            this.OnSelected = selected;
            this.Icon = icon;
        }
        #endregion
    }
}
