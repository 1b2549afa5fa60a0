/*
 * Shows the signed-in user's connected devices, paired with the group each belongs to, and opens a
 * device page when one is chosen. Init announces a nav bar when asked and sets empty collections.
 * Each time the view appears, it turns loading on and fetches the cached user. It then fetches the
 * cached groups for that user's account, flattens them into one entry per connected device, and
 * turns loading off. The groups step reads User.AccountId, so the user must be loaded first.
 * PageIsLoaded and ShowLoadingSpinner both derive from one loading flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using FormsToolkit;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Forms;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.Models.Manage;
using IO.Swagger.Model;
using BrivoNex.PageModels.Manage.Modals;
using Acr.UserDialogs;

namespace BrivoNex.PageModels.Manage
{
    public class ConnectedDevicePageModel : FreshBasePageModel
    {
        private Collection<CommonGroupResponse> _groups;
        private Collection<DeviceWithGroup> _displayedDevices;
        private CommonUserReturn _user;
        private ICommand _deviceSelectedCommand;
        private bool _isLoadingInternal;
        private bool _isFirstLoadInternal;

        public Collection<CommonGroupResponse> Groups
        {
            get { return _groups; }
            set
            {
                // Collection<T> does not override Equals, so this is a reference check: assigning
                // a new collection with the same contents still raises a notification.
                if (Object.Equals(_groups, value))
                    return;
                _groups = value;
                RaisePropertyChanged();
            }
        }
        public Collection<DeviceWithGroup> DisplayedDevices
        {
            get { return _displayedDevices; }
            set
            {
                if (Object.Equals(_displayedDevices, value))
                    return;
                _displayedDevices = value;
                RaisePropertyChanged();
            }
        }
        public CommonUserReturn User
        {
            get { return _user; }
            set
            {
                if (Object.Equals(_user, value))
                    return;
                _user = value;
                RaisePropertyChanged();
            }
        }
        public ICommand DeviceSelectedCommand
        {
            get { return _deviceSelectedCommand; }

            private set
            {
                if (Object.Equals(_deviceSelectedCommand, value))
                    return;
                _deviceSelectedCommand = value;
                RaisePropertyChanged();
            }

        }
        /// <summary>
        /// Always the opposite of ShowLoadingSpinner, since both read the same flag.
        /// </summary>
        public bool PageIsLoaded
        {
            get { return !_isLoading; }
        }
        public bool ShowLoadingSpinner
        {
            get { return _isLoading; }
        }
        private bool _isLoading
        {
            get
            {
                return _isLoadingInternal;
            }
            // Because the two public flags are computed, this setter raises notifications for both
            // of them as well as its own name.
            set
            {
                if (_isLoadingInternal == value)
                    return;

                _isLoadingInternal = value;
                RaisePropertyChanged("PageIsLoaded");
                RaisePropertyChanged("ShowLoadingSpinner");
                RaisePropertyChanged();
            }
        }
        private bool _isFirstLoad
        {
            get
            {
                return _isFirstLoadInternal;
            }
            set
            {
                if (_isFirstLoadInternal == value)
                    return;
                _isFirstLoadInternal = value;
                RaisePropertyChanged();
            }
        }

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private ISessionService _session;

        public ConnectedDevicePageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
            // The model starts in the loading state, so the spinner is shown before the first
            // appearance has fetched anything.
            _isLoading = true;
            _isFirstLoad = true;
            DeviceSelectedCommand = new Command<DisplayedDevice>(OnDeviceSelected);
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            // A non-null initData is cast to bool, so any other type throws InvalidCastException;
            // only true sends "DevicesPageHasNavBar".
            if (initData != null && (bool)initData)
                MessagingService.Current.SendMessage("DevicesPageHasNavBar", true);

            // Empty collections give bindings non-null lists until ViewIsAppearing fills them.
            Groups = new Collection<CommonGroupResponse>();
            DisplayedDevices = new Collection<DeviceWithGroup>();
        }

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            // This runs on every appearance, for example when returning from a device page, so the
            // lists are rebuilt each time; the cache decides whether new data is fetched.
            _SetIsLoading(true);

            User = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER),
                        secondsTilExpiration: 500, forceTryForNewData: false);

            // This must follow the User assignment because _refreshGroupInfo reads User.AccountId.
            Groups = await _refreshGroupInfo();
            DisplayedDevices = _buildDisplayedDevices(Groups);
            _SetIsLoading(false);
        }

        private void _SetIsLoading(bool isLoading)
        {
            _isLoading = isLoading;
            RaisePropertyChanged("PageIsLoaded");
            RaisePropertyChanged("ShowLoadingSpinner");
        }

        private void OnDeviceSelected(DisplayedDevice displayedDevice)
        {
            // The device object itself is passed as the init data of the device page.
            CoreMethods.PushPageModel<DevicePageModel>(displayedDevice.Device);
        }

        /// <summary> 
        /// Builds list of devices to display on dashboard.
        /// </summary>
        private Collection<DeviceWithGroup> _buildDisplayedDevices(Collection<CommonGroupResponse> groups)
        {
            // Example: if group A has devices with Connected true and null, and group B has one
            // with false, the result holds one entry, for A's first device.
            var displayedDevices = new Collection<DeviceWithGroup>();

            // Reduce groups down to connected devices only
            foreach (var group in groups)
            {
                foreach (var device in group.Devices)
                {
                    // Connected is nullable, and null counts as not connected.
                    if (device.Connected != null && device.Connected.Value)
                    {
                        Action<CommonGroupResponse> changeGroup = (g) =>
                        {
                        };

                        // A device listed in two groups yields two entries, one per group.
                        displayedDevices.Add(new DeviceWithGroup()
                        {
                            Group = group,
                            Data = device,
                            ChangeGroup = changeGroup
                        });
                    }
                }
            }

            return displayedDevices;
        }



        /// <summary>
        /// Refreshes the group info in the cache from the data api.
        /// </summary>
        private async Task<Collection<CommonGroupResponse>> _refreshGroupInfo(bool force = false)
        {
            // Starting from an empty collection means a failure that only shows the alert still
            // returns an empty list rather than null.
            var groups = new Collection<CommonGroupResponse>();
            try
            {
                // Get devices
                groups = await _session.GetCachedAsync<Collection<CommonGroupResponse>>("Groups", _dataFactory.GetGroups(User.AccountId, CredType.USER),
                            secondsTilExpiration: 84000, //23.3333 hours
                            forceTryForNewData: force
                        );
            }
            catch (Exception ex)
            {
                // Network failures are recognised only by substrings in the inner exception's
                // message; these push the no-internet modal and return an empty list without the
                // alert.
                if (ex.InnerException != null && ex.InnerException.Message != null && (ex.InnerException.Message.Contains("Network is unreachable") || ex.InnerException.Message.Contains("NameResolutionFailure")))
                {
                    await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true);
                    return new Collection<CommonGroupResponse>();
                }

                // Any other failure shows this alert and then falls through to return the empty
                // collection.
                await CoreMethods.DisplayAlert("Groups were not loaded.", "", "OK");
            }

            return groups;
        }
    }
}
