using FormsToolkit;
using FreshMvvm;
using IO.Swagger.Model;
using Newtonsoft.Json;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.Navigation;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Services;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using static IO.Swagger.Api.PerformanceTestApi;
using Acr.UserDialogs;
using static IO.Swagger.Api.BandwidthApi;
using MonkeyCache.FileStore;

namespace BrivoNex.PageModels.Manage
{
    public class DashboardPageModel : FreshBasePageModel
    {
        private enum NetworkUsage
        {
            Low,
            Medium,
            High
        };

        // Observables
        private ObservableCollection<CommonGroupResponse> _Groups;
        public ObservableCollection<CommonGroupResponse> Groups
        {
            get =>_Groups;
            set
            {
                // Equal values are skipped, so bindings only see real changes. Each setter below
                // follows the same rule.
                if (Equals(_Groups, value))
                {
                    return;
                }
                _Groups = value;
                RaisePropertyChanged(nameof(Groups));
            }
        }

        private ObservableCollection<DeviceWithGroup> _DisplayedDevices;
        public ObservableCollection<DeviceWithGroup> DisplayedDevices
        {
            get => _DisplayedDevices;
            set
            {
                if (Equals(_DisplayedDevices, value))
                {
                    return;
                }
                _DisplayedDevices = value;
                RaisePropertyChanged(nameof(DisplayedDevices));
            }
        }

        private CommonUserReturn _User;
    public CommonUserReturn User
        {
            get => _User;
            set
            {
                if (Equals(_User, value))
                {
                    return;
                }
                _User = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        private ICommand _GroupSelectedCommand;
        public ICommand GroupSelectedCommand
        {
            get => _GroupSelectedCommand;
            private set
            {
                if (Equals(_GroupSelectedCommand, value))
                {
                    return;
                }
                _GroupSelectedCommand = value;
                RaisePropertyChanged(nameof(GroupSelectedCommand));
            }
        }

        private ICommand _DeviceSelectedCommand;
        public ICommand DeviceSelectedCommand
        {
            get => _DeviceSelectedCommand;
            private set
            {
                if (Equals(_DeviceSelectedCommand, value))
                {
                    return;
                }
                _DeviceSelectedCommand = value;
                RaisePropertyChanged(nameof(DeviceSelectedCommand));
            }
        }

        // Speed test download data object.
        private SpeedTestWidgetData _Download;
        public SpeedTestWidgetData Download
        {
            get => _Download;
            set
            {
                if (Equals(_Download, value))
                {
                    return;
                }
                _Download = value;
                RaisePropertyChanged(nameof(Download));
            }
        }

        // Speed test upload data object.
        private SpeedTestWidgetData _Upload;
        public SpeedTestWidgetData Upload
        {
            get =>  _Upload;
            set
            {
                if (Equals(_Upload, value))
                {
                    return;
                }
                _Upload = value;
                RaisePropertyChanged(nameof(Upload));
            }
        }

        // Speed test history data object.
        private AccountsPerftestListResponse _AllSpeedTestData;
        public AccountsPerftestListResponse AllSpeedTestData
        {
            get =>_AllSpeedTestData;
            set
            {
                if (Equals(_AllSpeedTestData, value))
                {
                    return;
                }
                _AllSpeedTestData = value;
                RaisePropertyChanged(nameof(AllSpeedTestData));
            }
        }

        private AccountsPerftestSettings _PerftestSettings;
        public AccountsPerftestSettings PerftestSettings
        {
            get => _PerftestSettings;
            set
            {
                if (Equals(_PerftestSettings, value))
                {
                    return;
                }
                _PerftestSettings = value;
                RaisePropertyChanged(nameof(PerftestSettings));
            }
        }

        /// <summary>
        /// PageIsLoaded and ShowLoadingSpinner are always opposites of each other.
        /// </summary>
        private bool _isLoading;
        public bool PageIsLoaded
        {
            get => !_isLoading;
        }

        public bool ShowLoadingSpinner
        {
            get => _isLoading;
        }

        // Bandwidth usage history object.
        private ObservableCollection<BandwidthWidgetDataObject> _BandwidthHistoryData;
        public ObservableCollection<BandwidthWidgetDataObject> BandwidthHistoryData
        {
            get => _BandwidthHistoryData;
            set
            {
                if (Equals(_BandwidthHistoryData, value))
                {
                    return;
                }
                _BandwidthHistoryData = value;
                RaisePropertyChanged(nameof(BandwidthHistoryData));
            }
        }

        private int _NumberOfConnectedDevices;
        public int NumberOfConnectedDevices
        {
            get => _NumberOfConnectedDevices;
            private set
            {
                if (_NumberOfConnectedDevices == value)
                {
                    return;
                }
                _NumberOfConnectedDevices = value;
                RaisePropertyChanged(nameof(NumberOfConnectedDevices));
            }
        }

        private bool _ShowSpeedTest;
        public bool ShowSpeedTest
        {
            get => _ShowSpeedTest;
            set
            {
                if (_ShowSpeedTest == value)
                {
                    return;
                }
                _ShowSpeedTest = value;
                RaisePropertyChanged(nameof(ShowSpeedTest));
            }
        }

        private string _NetworkUsageBadgeText;
        public string NetworkUsageBadgeText
        {
            get => _NetworkUsageBadgeText;
            set
            {
                if (string.Equals(_NetworkUsageBadgeText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _NetworkUsageBadgeText = value;
                RaisePropertyChanged(nameof(NetworkUsageBadgeText));
            }
        }

        private Color _NetworkUsageBadgeColor;
        public Color NetworkUsageBadgeColor
        {
            get => _NetworkUsageBadgeColor;
            set
            {
                if (_NetworkUsageBadgeColor == value)
                {
                    return;
                }
                _NetworkUsageBadgeColor = value;
                RaisePropertyChanged(nameof(NetworkUsageBadgeColor));
            }
        }

        private bool _HasIncompatibleHardware;
        public bool HasIncompatibleHardware
        {
            get => _HasIncompatibleHardware;
            set
            {
                if(_HasIncompatibleHardware == value)
                {
                    return;
                }
                _HasIncompatibleHardware = value;
                RaisePropertyChanged(nameof(HasIncompatibleHardware));
            }
        }
// The fields below are used in combination when deiciding what to show for the bandwidth widget:


        // If they are allowed to access the feature based on the router settings.
        private bool _CapableOfBandwidth;

        // Not necessarily allowed to view, for a number of reasons.
        // One reason is that if they have NOT enabled it, _and_ they are on a premium plan,
        // They will have the option of enabling it.
        private bool _BandwidthAllowed;

        // If they have enabled the feature.
        private bool _BandwidthEnabled;

        /// <summary>
        /// All three bandwidth properties only notify through _UpdateBandwidthPermissions, so the
        /// flags must not be set directly without calling it.
        /// </summary>
        public bool ShowBandwidth
        {
            get => (_CapableOfBandwidth && _BandwidthAllowed);
        }

        // Shows an enable button instead of the chart.
        public bool ShowBandwidthEnableButton
        {
            get => _CapableOfBandwidth && _BandwidthAllowed && !_BandwidthEnabled;
        }

        public bool ShowBandwidthChart
        {
            get => _CapableOfBandwidth && _BandwidthAllowed && _BandwidthEnabled;
        }
// end bandwidth fields

        // Used to display the Expectation warning if there are not expectations set.
        private bool _NeedsExpectedSpeeds;
        public bool NeedsExpectedSpeeds
        {
            get => _NeedsExpectedSpeeds;
            set
            {
                if (_NeedsExpectedSpeeds == value)
                {
                    return;
                }
                _NeedsExpectedSpeeds = value;
                RaisePropertyChanged(nameof(NeedsExpectedSpeeds));
            }
        }

        /// <summary>
        /// NetworkStatusIsGood and NetworkStatusIsBad are always opposites, and both are notified
        /// by _SetRouterStatus.
        /// </summary>
        private bool _networkIsGood;
        public bool NetworkStatusIsGood
        {
            get => _networkIsGood;
        }

        public bool NetworkStatusIsBad
        {
            get => !_networkIsGood;
        }

        private bool _isFirstLoad;
        private int _refreshHiddenNumOfClicks;
        private int _popAModalNumOfClicks;

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private ISessionService _session;

        private IProgressDialog spinner;
        private ProgressDialogConfig pdc;

        private System.Threading.Timer _ticker;
        private System.Threading.Timer _Ticker
        {
            get => _ticker;
            set
            {
                if (Equals(_ticker, value))
                {
                    return;
                }
                _ticker = value;
                RaisePropertyChanged(nameof(_Ticker));
            }
        }

        /// <summary>
        /// Initialises the commands and defaults up front, so bindings have values before Init and
        /// before the first load.
        /// </summary>
        public DashboardPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
            _InitializeEverything();
        }

        /// <summary>
        /// Every call adds another connectivity handler and message subscription, since += and
        /// Subscribe add rather than replace.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            Groups = new ObservableCollection<CommonGroupResponse>();

            Connectivity.ConnectivityChanged += (sender, args) =>
            {
                // If this opens, make sure to change the messaging on the modal to fit the needs of the dashboard conductivity change.
                if (args.NetworkAccess != NetworkAccess.Internet)
                {
                    // Losing internet opens the modal and skips the reload. Regaining internet
                    // reloads without awaiting.
                    CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true);
                    return;
                }
                loadStuff();
            };

            // Initialize Widget default data - this will be quickly replaced in the ViewIsAppearing when
            // the actual data is handled.
            Download = new SpeedTestWidgetData(120, 150);
            Upload = new SpeedTestWidgetData(10, 15);

            // Update the bandwidth summary when the time is right.
            FormsToolkit.MessagingService.Current.Subscribe("RefreshBandwidthSummary", (obj) =>
            {
                _LoadBandwidth(User);
            });

            // Open the bandwidth page when requested, unless the page is still loading.
            FormsToolkit.MessagingService.Current.Subscribe("OpenBandwidthPageClicked", (obj) =>
            {
                // Ignored while a load is running, so the page cannot be pushed mid-load.
                if (!_isLoading)
                {
                    _OpenBandwidthPage();
                }
            });
        }

        public Command onNotificationClicked
        {
            get => new Command(() =>
            {
                CoreMethods.PushPageModel<NotificationsPageModel>(null);
            });
        }

        public Command OnAddGroupClicked
        {
            get => new Command(async () =>
            {
                await _LaunchNameModal();
            });
        }

        /// <summary>
        /// Marks the page as loading before navigating, so returning shows the spinner until
        /// ViewIsAppearing reloads.
        /// </summary>
        public Command OnOpenSpeedTest
        {
            get => new Command(async () =>
            {
                _SetPageIsLoading(true);
                await CoreMethods.PushPageModel<SpeedTestPageModel>(null);
            });
        }

        public Command OnOpenSpeedTestSettingsClicked
        {
            get => new Command(async () =>
            {
                await CoreMethods.PushPageModel<SpeedTestSettingsPageModel>(null);
            });
        }

        /// <summary>
        /// Loading only runs on the tap after the counter passes 6. From zero, taps 1 to 7 just
        /// count up, tap 8 reloads and resets the counter. A tap during a load still resets it.
        /// </summary>
        public Command OnREFRESH
        {
            get => new Command(async () =>
            {
                if(_refreshHiddenNumOfClicks > 6)
                {
                    if (!_isLoading)
                    {
                        await loadStuff();
                    }
                    _refreshHiddenNumOfClicks = 0;
                }
                else
                {
                    _refreshHiddenNumOfClicks++;
                }
            });
        }

     public Command OnConnectedDevicesClicked
        {
            get => new Command(async () =>
            {
                _SetPageIsLoading(true);
                // Switches to tab 2 before sending the filter message, so the tab's page is active
                // to receive "online".
                await BrivoNex.Navigation.RLNavigation.SwitchSelectedTab(2);
                FormsToolkit.MessagingService.Current.SendMessage<string>("SetAllDevicesFilter", "online");
            });
        }

        public Command OnEnableBandwidthClicked
        {
            get => new Command(async () =>
            {
                // After enabling monitoring, the cached router settings are dropped and the whole
                // dashboard reloads to pick up the new state.
                await _dataFactory.UpdateRouterSetting("features", "enableBandwidthMonitoring", true);
                _session.RemoveFromCache("RouterSettings");
                await loadStuff();
            });
        }

        public Command OnBandwidthClicked
        {
            get => new Command(() =>
            {
                _OpenBandwidthPage();
            });
        }

        public Command OnOpenRouterCompatibilityClicked
        {
            get => new Command(async () =>
            {
                // Default URL which opens on Android.
                string hardwareCompatUrl = "https://static.brivonex.example/App/hardware_compatibility.htm";
                // Only iOS gets the PDF; every other platform opens the HTML page.
                if(Device.RuntimePlatform == Device.iOS)
                {
                    // Work around for the fact that iOS does not support HTML rendering.
                    // In the backend, the PDF contains the same as the HTML version and is manually
                    // updated each time the document is, so there is no need to have the HTML to PDF conversion slow down performance.
                    hardwareCompatUrl = "https://static.brivonex.example/App/Hardware_Compatibility.pdf";
                }
                await CoreMethods.PushPageModel<BrowserPageModel>(new WebSettings { Source = hardwareCompatUrl });
            });
        }

        async void _OpenBandwidthPage()
        {
            _SetPageIsLoading(true);
            await CoreMethods.PushPageModel<BandwidthPageModel>(null);
        }

        private async Task _LaunchNameModal()
        {
            var cnc = new ChangeNameCallback { Title = "Create A New Group", Description = "What would you like to name this new Group?", CurrentName = "" };
            string name = await _CreateNewGroup(cnc);

            // Null or empty means the modal gave no name, so no group is created.
            if (String.IsNullOrEmpty(name)) { return; }

            try
            {
                _userDialogs.ShowLoading();
                await _dataFactory.CreateGroupAsync(User.AccountId, name, CredType.USER);
                // Re-reads the groups through the session cache after creating one.
                Groups = await RefreshGroupInfo(this.Groups);
                _userDialogs.HideLoading();
            }catch(Exception ex)
            {
                _userDialogs.HideLoading();
                await _userDialogs.AlertAsync("Something went wrong while creating a new Group. Try again.");
            }
        }

        /// <summary>
        /// Hands a completion source to the name modal. The returned task finishes only when the
        /// modal sets a result, so the caller waits until then.
        /// </summary>
        private Task<string> _CreateNewGroup(ChangeNameCallback cnc)
        {
            var tcs = new TaskCompletionSource<string>();
            cnc.tcs = tcs;

            CoreMethods.PushPageModel<ChangeNameModalPageModel>(cnc, true);

            return tcs.Task;
        }

        private void OnGroupSelected(CommonGroupResponse group)
        {
            CoreMethods.PushPageModel<GroupPageModel>(group);
        }

        private void OnDeviceSelected(DisplayedDevice displayedDevice)
        {
            CoreMethods.PushPageModel<DevicePageModel>(displayedDevice.Device);
        }

        /// <summary>
        /// Full reload. It resets all state, then loads the user, the account, the router status,
        /// the speed test, bandwidth and the groups, in that order.
        /// </summary>
        private async Task loadStuff()
        {
            _SetPageIsLoading(true);
            // Resets the bandwidth permissions, badge and counters to their defaults, so nothing
            // from a previous load survives.
            _InitializeEverything(); // Make sure we start over everytime.

            // Get User Data
            CommonUserReturn userInfo;
            try
            {
                // forceTryForNewData is true, so the user is always fetched again rather than read
                // from the cache.
                userInfo = await _session.GetCachedAsync(
                    "User",
                    _dataFactory.GetAuthenticatedUser(),
                    forceTryForNewData: true);
            }
            catch(Exception ex)
            {
                await CoreMethods.DisplayAlert("User Load Failed", "Error", "OK");
                _SetPageIsLoading(false);
                return;
            }
            User = userInfo;

            AccountsListResponse accountInfo;

            try
            {
                accountInfo = await _session.GetAccountAsync(userInfo.AccountId);
            }catch(Exception ex)
            {
                await CoreMethods.DisplayAlert("Failed to get information about your network.", "Error", "OK");
                _SetPageIsLoading(false);
                return;
            }

            // Connected is a nullable comparison, so null counts as offline.
            if (accountInfo.Router.Connected == true)
            {
                _SetRouterStatus(true);
            }
            else
            {
                _SetRouterStatus(false);
            }

            try
            {
                // A router without "perftest" skips the speed test and shows the incompatible-hardware
                // state instead.
                if (accountInfo.Router.Capabilities.Contains("perftest"))
                {
                    await _LoadSpeedtest(userInfo);
                }
                else
                {
                    HasIncompatibleHardware = true;
                }

                // Capability is set before loading so the bandwidth card can appear early. Allowed and
                // enabled are left unchanged and come from LoadDashboardInParallelAsync.
                if (accountInfo.Router.Capabilities.Contains("bandwidth"))
                {
                    // Set permissions for the Bandwidth display immediately.
                    _UpdateBandwidthPermissions(capable:true, allowed:null, enabled:null);

                    // Load the bandwdith data and ready it for display.
                    await _LoadBandwidth(userInfo);
                }

                await LoadDashboardInParallelAsync(userInfo, accountInfo);
            }
            catch(Exception ex)
            {
                if(ex != null)
                {
                    await CoreMethods.DisplayAlert("Failed to get information about your account.", "Error 7600", "OK");
                }
                _SetPageIsLoading(false);
                return;
            }
            _SetPageIsLoading(false);
        }

        /// <summary>
        /// Starts the groups, speed test, bandwidth, router settings and entitlement requests
        /// together, then applies their results. Any failure, including one from Task.WhenAll, is
        /// caught here and shown as Error 7601.
        /// </summary>
        private async Task LoadDashboardInParallelAsync(
            CommonUserReturn userInfo,
            AccountsListResponse accountInfo)
        {
            try
            {
                // Call Get Groups in Parallel
                var getGroups = RefreshGroupInfo(this.Groups);
                // Tasks that have already completed stand in for the speed test and bandwidth
                // loads when the router lacks the capability, so Task.WhenAll can always take all
                // five.
                Task speedTest = Task.Run(async () => { return; });
                Task bandwidth = Task.Run(async () => { return; });
                if (accountInfo.Router.Connected == true)
                {
                    _SetRouterStatus(true);
                }
                else
                {
                    _SetRouterStatus(false);
                }

                if (accountInfo.Router.Capabilities.Contains("perftest"))
                {
                    speedTest = _LoadSpeedtest(userInfo);
                }
                else
                {
                    HasIncompatibleHardware = true;
                }

                // Launch the Bandwidth load immediately, but only for capable routers.
                // Also set permissions for a quicker display.
                if (accountInfo.Router.Capabilities.Contains("bandwidth"))
                {
                    _UpdateBandwidthPermissions(capable: true, allowed: null, enabled: null);

                    // Load the bandwidth data.
                    bandwidth = _LoadBandwidth(userInfo);
                }

                // Get the router's Bandwidth Monitoring Status. 
                Task<RouterSettings> getRouterSettings = _session.GetCachedAsync<RouterSettings>("RouterSettings", _dataFactory.GetRouterSettingsAsync(), secondsTilExpiration: 60 * 60, forceTryForNewData: true);

                // Get the client's Bandwidth Monitoring Status
                Task<bool> entitlementCheck = Entitlements.AllowBandwidthSummaryAsync();

                // Wait until all tasks are complete and setup is finished.
                await Task.WhenAll(getGroups, speedTest, bandwidth, getRouterSettings, entitlementCheck);

                // Save the state of Groups. 
                // They are taken as the cache holds them now, as a group created during this load
                // may put the fresh list there after the load read its own.
                Groups = Barrel.Current.Exists("Groups") ? ConvertToObservableGroups(Barrel.Current.Get<Collection<CommonGroupResponse>>("Groups")) : await getGroups;
                
                // Create the list of devices to be shown.
                DisplayedDevices = _buildDisplayedDevices(Groups);

                // yeah good, they allowed groups to load the first time. Time to turn that off.
                if (Groups.Count > 0)
                {
                    _isFirstLoad = false;
                }

                RaisePropertyChanged("Groups");

                /**
                * Now to set permissions for Bandwidth display...
                */
                RouterSettings rs = await getRouterSettings;
                // quickly assume false - the router has not yet been asked to start bandwidth monitoring.
                _session.SetStringValueByKey("BandwidthMonitoringStatus", false.ToString());

                foreach(RouterSettingsObject rso in rs.Settings)
                {
                    // Now evaluate the actual state.
                    if (rso.Name == "enableBandwidthMonitoring" && ((bool)rso.Value) == true)
                    {
                        // Enabled is only ever set to true here. Its false default comes from
                        // _InitializeEverything.
                        _UpdateBandwidthPermissions(null, null, enabled:true);
                    }
                }
                // Entitlements factor
                if (await entitlementCheck == true)
                {
                    // They are allowed to utilize the service, eventually.
                    _UpdateBandwidthPermissions(null, allowed:true, null);
                }


            }catch(Exception ex)
            {
                // Something went wrong, but the dashboard is displayed anyway.
                // Someone would know that it needs to be refreshed because it gets
                // stuck on loading...
                await CoreMethods.DisplayAlert("Failed to get all needed information for the dashboard.", "Error 7601", "OK");

                _SetPageIsLoading(false);
            }
        }

        /// <summary>
        /// Resets everything a load derives to its defaults: loading on, network good, first load,
        /// counters zero, badge Low and all bandwidth flags off.
        /// </summary>
        private void _InitializeEverything()
        {
            //Command methods for clicking on the groups and the device on the dashboard
            DeviceSelectedCommand = new Command<DisplayedDevice>(OnDeviceSelected);
            GroupSelectedCommand = new Command<CommonGroupResponse>(OnGroupSelected);
            ShowSpeedTest = false;

            PerftestSettings = null;

            _isLoading = true;
            _networkIsGood = true;
            _isFirstLoad = true;
            _refreshHiddenNumOfClicks = 0;
            _popAModalNumOfClicks = 0;

            NumberOfConnectedDevices = 0;
            BandwidthHistoryData = new ObservableCollection<BandwidthWidgetDataObject>();

            NeedsExpectedSpeeds = true;

            HasIncompatibleHardware = false;

            NetworkUsageBadgeText = "Low";
            // The resource key must exist in the application resources, or the lookup throws.
            NetworkUsageBadgeColor = (Color)Application.Current.Resources["SuccessColor"];

            // Bandwidth permission initialization
            _CapableOfBandwidth = false;
            _BandwidthEnabled = false;
            _BandwidthAllowed = false;
        }

        // Updates the permissions for bandwidth without the need for passing back
        // booleans to detect whether something is set.
        private void _UpdateBandwidthPermissions(bool? capable, bool? allowed, bool? enabled)
        {
            if(capable != null)
            {
                _CapableOfBandwidth = (bool)capable;
            }
            if (allowed!= null)
            {
                _BandwidthAllowed = (bool)allowed;
            }
            if (enabled != null)
            {
                _BandwidthEnabled = (bool)enabled;
                // The enabled state is mirrored into the session under "BandwidthMonitoringStatus"
                // as "True" or "False".
                _session.SetStringValueByKey("BandwidthMonitoringStatus", ((bool)enabled).ToString());
            }

            RaisePropertyChanged(nameof(ShowBandwidth));
            RaisePropertyChanged(nameof(ShowBandwidthEnableButton));
            RaisePropertyChanged(nameof(ShowBandwidthChart));

            // Remove the page loader spinner, BUT only AFTER everything has evaluated to true.
            // Without this, any speed test widgets that are being displayed disappear for a moment
            // and cause visual confusion for the user, causing the idea that they lost all
            // their speed test results.
            if (ShowBandwidthChart)
            {
                _session.SetStringValueByKey(StorageKeys.AllowBandwidthPage, true.ToString());
            }
        }

        private void _UpdateNetworkUsageBadge(NetworkUsage status)
        {
            switch(status)
            {
                case NetworkUsage.Low:
                    {
                        NetworkUsageBadgeText = "Low";
                        NetworkUsageBadgeColor = (Color)Application.Current.Resources["SuccessColor"];
                        break;
                    }
                case NetworkUsage.Medium:
                    {
                        NetworkUsageBadgeText = "Medium";
                        NetworkUsageBadgeColor = (Color)Application.Current.Resources["CautionColor"];
                        break;
                    }
                case NetworkUsage.High:
                    {
                        NetworkUsageBadgeText = "High";
                        NetworkUsageBadgeColor = (Color)Application.Current.Resources["ErrorColor"];
                        break;
                    }
            }// End of switch
        }

        private void _SetRouterStatus(bool networkStatusIsGood)
        {
            _networkIsGood = networkStatusIsGood;
            RaisePropertyChanged(nameof(NetworkStatusIsGood));
            RaisePropertyChanged(nameof(NetworkStatusIsBad));
        }

        /// <summary>
        /// Loads the expected speeds and the latest download and upload tests into the widgets.
        /// Exceptions are logged and rethrown to the caller, except for a failed history load,
        /// which shows its own alert and returns.
        /// </summary>
        private async Task _LoadSpeedtest(CommonUserReturn userInfo)
        {
            try
            {
                int expDown = 0;
                int expUp = 0;
                // Filter out the exceptions for upload and download speed tests
                PerftestSettings = await BrivoNex.Helpers.PerfTestData.GetPerfTestSettings(userInfo.AccountId);

                // The expectation warning only clears when both download and upload expectations
                // are set.
                if (PerftestSettings.Expectations.Download != null && PerftestSettings.Expectations.Upload != null)
                {
                    NeedsExpectedSpeeds = false;
                }
                else
                {
                    NeedsExpectedSpeeds = true;
                }

                // A missing expectation falls back to 125111, the same value for download and
                // upload.
                if (PerftestSettings.Expectations.Download == null) { expDown = 125111; } else
                {
                    expDown = PerftestSettings.Expectations.Download.Value;
                }

                if (PerftestSettings.Expectations.Upload == null) { expUp = 125111; } else
                {
                    expUp = PerftestSettings.Expectations.Upload.Value;
                }

                // Get the user<->account associated Speed Test Data.
                try
                {
                    AllSpeedTestData = await _session.GetCachedAsync<AccountsPerftestListResponse>(
                        "SpeedTestData",
                        _dataFactory.ListAllSpeedTestsAsync(User.AccountId, CredType.USER),
                        forceTryForNewData: false);
                }
                catch(Exception ex)
                {
                    await CoreMethods.DisplayAlert("Speed Test Data Failed to Load", "Error 8741", "OK");
                    _SetPageIsLoading(false);
                    return;
                }

                // Create a speedtest helper object then get the lastest and
                // -greatest download and upload speedtests, then filter them for
                // a bit of data clean up
                var _PerfUtils = new PerformanceTestUtilities();
                var filteredDownloadSpeedTestList = _PerfUtils.FilterPerfTests(AllSpeedTestData.Data, "download", true);

                // With no download tests, both widgets show 1 as the measured value, and the
                // latest-test lookups below are skipped.
                if (filteredDownloadSpeedTestList.Count < 1)
                {
                    // There are no speed tests
                    this.Download = new SpeedTestWidgetData(1 , Tools.BytesToMegaBits(expDown));
                    this.Upload = new SpeedTestWidgetData(1, Tools.BytesToMegaBits(expUp));
                    ShowSpeedTest = true;
                    // Marks the speed test data as shown in the session, as in the normal path
                    // below.
                    _session.SetStringValueByKey(StorageKeys.AllowSpeedTestPage, true.ToString());
                    return;
                }
                var downloadPerfTest = _PerfUtils.GetLatestTest(AllSpeedTestData.Data, "download", true);
                var uploadPerfTest = _PerfUtils.GetLatestTest(AllSpeedTestData.Data, "upload", true);

                // Grab lastest test for both download and upload
                double downloadPerfTestValue = _PerfUtils.GetSpeed(downloadPerfTest);
                double uploadPerfTestValue = _PerfUtils.GetSpeed(uploadPerfTest);

                // show the latest results on the front end
                this.Download = new SpeedTestWidgetData(downloadPerfTestValue, Tools.BytesToMegaBits(expDown));
                this.Upload = new SpeedTestWidgetData(uploadPerfTestValue, Tools.BytesToMegaBits(expUp));
                ShowSpeedTest = true;
                _session.SetStringValueByKey(StorageKeys.AllowSpeedTestPage, true.ToString());
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error loading speed test data on dashboard.");
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the chart points with the bandwidth summary for the last 630 seconds, oldest
        /// first. The badge is only re-rated when at least one point came back.
        /// </summary>
        private async Task _LoadBandwidth(CommonUserReturn userInfo)
        {
            // Create a date object for the current time, now.
            var dateTimeNow = DateTime.Now;
            // and one for 630 seconds ago (just over 10 minutes).
            var dateTimeGraphPeriod = DateTime.Now.AddSeconds(-630);

            // The current time goes first and the earlier time second, and both are converted to
            // Unix time.
            var bandwidthHistory = await _dataFactory.ListBandwidthAsync(
                userInfo.AccountId,
                "summary",
                (double?)EpochTools.ToUnixTime(dateTimeNow, false),
                (double?)EpochTools.ToUnixTime(dateTimeGraphPeriod, false),
                null, null, null);
            // The graph is restricted to the five most recent points.
            // Each point is about 120 seconds apart, or two minutes.
            // So for every inner response 0-4, add a new data point.

            // Clear out the existing data on the graph.
            BandwidthHistoryData.Clear();

            // There' is a point in ordering these so that the most recent data is the rightmost on the graph.
            // 0-length is 4 elements total, since low end is inclusive. So, this starts up at 4, but also must include 0 not just '<'
            for (int i = bandwidthHistory.Data.Count - 1; i > -1; i--)
            {
                // show or hide the card, and if show then bind to the datapoint for 'anyUsageDelta', which represents the net usage in bytes in the period.
                BandwidthHistoryData.Add(new BandwidthWidgetDataObject(
                    Tools.BytesToBitsPerSecond(
                        bandwidthHistory.Data[i].DownloadConsumed.Value + bandwidthHistory.Data[i].UploadConsumed.Value, 15),
                    EpochTools.FromUnixTime(
                        bandwidthHistory.Data[i].PeriodEnd.Value)));
            }

            // Now since this data is updated, if there was any then update the network status call.
            if (BandwidthHistoryData.Count > 0)
            {
                await _AnalyzeNetworkUsage(BandwidthHistoryData);
            }

            RaisePropertyChanged("BandwidthHistoryData");
        }

        /// <summary>
        /// Rates the latest bandwidth point against the expected speeds and sets the Low, Medium or
        /// High badge. When expectations are missing or there are no points, the badge is left as
        /// it was, which after _InitializeEverything is "Low".
        /// </summary>
        private async Task _AnalyzeNetworkUsage(ObservableCollection<BandwidthWidgetDataObject> bandwidthHistoryData)
        {
            if(PerftestSettings == null)
            {
                PerftestSettings = await Helpers.PerfTestData.GetPerfTestSettings(User.AccountId);
            }
            if (PerftestSettings.Expectations.Download == null || PerftestSettings.Expectations.Upload == null || bandwidthHistoryData.Count < 1)
            {
                // Do not process unset expectations or involve uncalculated results.
                return;
            }
            // Because element 0 is the most recent, analyze the latest result.
            double netUsageInMB = bandwidthHistoryData[bandwidthHistoryData.Count - 1].AmountConsumed;
            // Add the download and upload expectations together, and convert the value to megabytes from bits.
            double expectationInMB = Tools.BytesToMegaBits(
                PerftestSettings.Expectations.Download.Value + PerftestSettings.Expectations.Upload.Value);

            // The spirit of this result is not to actually display how many megabytes are used but to display a convenient
            // metric to base the status display on.
            double netUsageMetric = netUsageInMB / expectationInMB;
            // Preliminary assessment.
            if (netUsageMetric > .85)
            {
                _UpdateNetworkUsageBadge(NetworkUsage.High);
            }
            else if (netUsageMetric > .30)
            {
                _UpdateNetworkUsageBadge(NetworkUsage.Medium);
            }
            else
            {
                _UpdateNetworkUsageBadge(NetworkUsage.Low);
            }
        }

        /// <summary>
        /// The only place that notifies the loading properties, so _isLoading must be changed
        /// through here.
        /// </summary>
        private void _SetPageIsLoading(bool loading)
        {
            _isLoading = loading;
            RaisePropertyChanged(nameof(PageIsLoaded));
            RaisePropertyChanged(nameof(ShowLoadingSpinner));
        }

        /// <summary>
        /// Returns the cached or fetched groups, or on failure the groups that were passed in. With
        /// no existing groups, the user can retry, which calls this method again for as long as
        /// they choose "Try again".
        /// </summary>
        public async Task<ObservableCollection<CommonGroupResponse>> RefreshGroupInfo(ObservableCollection<CommonGroupResponse> groups)
        {
            try
            {
                var GroupCollection = await _session.GetCachedAsync(
                    "Groups",
                    _dataFactory.GetGroups(User.AccountId, CredType.USER),
                    forceTryForNewData: false);
                // Convert the Collection to Observable
                groups = ConvertToObservableGroups(GroupCollection);
            }
            catch (Exception ex)
            {
                //First we need to handle the weird wrapped exception that can happen because of an aggregate Task in the parallel loading
                if(ex.InnerException != null && ex.InnerException.Message != null && (ex.InnerException.Message.Contains("Network is unreachable") || ex.InnerException.Message.Contains("NameResolutionFailure")))
                {
                    if(Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true);
                        return groups;
                    }

                }
                if (groups.Count > 0)
                {
                    _userDialogs.Toast("Poor internet connection, page may be slow to reflect changes.");
                    return groups;
                }
                else if (await CoreMethods.DisplayAlert("Groups were not loaded. This is most likely because of poor internet connection.", "", "Try again", "Cancel") == true)
                {
                    return await RefreshGroupInfo(groups);
                }
            }
            return groups;
        }

        /// <summary>
        /// Only devices that are connected, shown and auto-shown are listed. All three nullables
        /// must have values, or .Value throws.
        /// </summary>
        private ObservableCollection<DeviceWithGroup> _buildDisplayedDevices(ObservableCollection<CommonGroupResponse> groups)
        {
            ObservableCollection<DeviceWithGroup> displayDevices = new ObservableCollection<DeviceWithGroup>();

            foreach (CommonGroupResponse group in groups)
            {
                foreach (CommonGroupResponseDevices device in group.Devices)
                {
                    if (device.Connected.Value && device.Show.Value && device.AutoShow.Value)
                    {
                        // The change-group callback does nothing on the dashboard.
                        Action<CommonGroupResponse> thisCallback = (g) =>
                        {
                            return;
                        };
                        displayDevices.Add(new DeviceWithGroup { Group = group, Data = device, ChangeGroup = thisCallback });
                    }
                }
            }

            return displayDevices;
        }

        /// <summary>
        /// Copies the groups into an observable collection and counts devices that are connected
        /// and shown. It also gives groups with no avatar the generic image, changing the input
        /// items themselves.
        /// </summary>
        private ObservableCollection<CommonGroupResponse> ConvertToObservableGroups(Collection<CommonGroupResponse> groups)
        {
            int onlineDevices = 0;
            ObservableCollection<CommonGroupResponse> observableGroups = new ObservableCollection<CommonGroupResponse>();
            for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
            {
                if (string.IsNullOrEmpty(groups[groupIndex].Styles.Avatar))
                {
                    groups[groupIndex].Styles.Avatar = "personGeneric.jpg";
                }
                for (int deviceIndex = 0; deviceIndex < groups[groupIndex].Devices.Count; deviceIndex++)
                {
                    if (groups[groupIndex].Devices[deviceIndex].Connected.HasValue)
                    {
                        if (groups[groupIndex].Devices[deviceIndex].Connected.Value)
                        {
                            // Reached only when Connected has a value, but Show.Value throws if
                            // Show is null.
                            if (groups[groupIndex].Devices[deviceIndex].Show.Value)
                            {
                                onlineDevices++;
                            }
                        }
                    }
                }
                observableGroups.Add(groups[groupIndex]);
            }

            NumberOfConnectedDevices = onlineDevices;

            return observableGroups;
        }

        /// <summary>
        /// On the first load, the page either locks behind the splash screen or loads directly. On
        /// later appearances it reloads unless a lockout entry exists and has expired.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            bool disableAppLock = false;
            // If the stored value is missing or does not parse, disableAppLock stays false and the
            // lock applies.
            bool disableAppLockParsed = bool.TryParse(_session.GetValueByKey("AppLockingDisabled"), out disableAppLock);
            if (_isFirstLoad)
            {
                if (!disableAppLock)
                {
                    // Lock the session only if the device settings allow for it.
                    await _authHelper.SplashScreen(CoreMethods, new SplashScreenCallback { Callback = _splashCallback, AllowFingerprint = true, Back = false });
                }
                else
                {
                    // Just load the data without the delay. App lock is disabled by the user
                    await loadStuff();
                }
            }
            // Reload unless the splash screen lockout has expired.
            else if (disableAppLock || !Barrel.Current.Exists(key: "SplashScreenLockout") || !Barrel.Current.IsExpired(key: "SplashScreenLockout"))
            {
                await loadStuff();
            }
            else
            {
                // The splash screen lockout has expired.
                _SetPageIsLoading(false);
            }
            // Kickstart the charts - this is used now to make sure that the charts actually startup in the order in which they should present.
            FormsToolkit.MessagingService.Current.SendMessage("StartTheBandwidthChart");
        }

        /// <summary>
        /// Marks the page as loading, so the spinner shows until the next load finishes.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            _SetPageIsLoading(true);

            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Called once the splash screen is passed. It stores a one-day lockout entry and then
        /// starts the load without awaiting it.
        /// </summary>
        private void _splashCallback()
        {
            // set a lockout period
            Barrel.Current.Add(key: "SplashScreenLockout", data: true, expireIn: System.TimeSpan.FromDays(1));
            // Since loadStuff is async, the _isFirstLoad will kick it off in the background.
            loadStuff();
        }
    }
}
