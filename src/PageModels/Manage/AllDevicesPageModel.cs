/*
 * Backs a page that lists devices from the user's groups, filtered by connection state and
 * visibility and optionally narrowed to one selected group. Each appearance subscribes to
 * filter-change messages, loads the user and then the groups through the session cache, and
 * rebuilds DisplayedDevices from them; disappearance drops the subscription. Selecting a device
 * sets NeedToRefreshData so the next appearance forces a fresh group load. Creating a group
 * through the name modal forces a group reload, and each listed device carries an action that
 * moves it to another group and reloads the groups.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using FormsToolkit;
using BrivoNex.Helpers;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using IO.Swagger.Api;
using IO.Swagger.Model;
using Acr.UserDialogs;
using System.Net.Http;
using BrivoNex.Models.Manage;
using Xamarin.Essentials;
using BrivoNex.Services;

namespace BrivoNex.PageModels.Manage
{
    public class AllDevicesPageModel : FreshBasePageModel
    {
        ObservableCollection<AllDevicesGroup> _groups;
        ObservableCollection<DeviceWithGroup> _displayedDevices;

        public ObservableCollection<AllDevicesGroup> Groups { get { return _groups; } set { if(!object.Equals(_groups, value)) { _groups = value; RaisePropertyChanged("Groups"); } } }
        /// <summary>
        /// Replacing the list also raises NoDevices and HasDevices, since both are computed from
        /// it; while it is null both report false.
        /// </summary>
        public ObservableCollection<DeviceWithGroup> DisplayedDevices { get { return _displayedDevices; } set { if(!object.Equals(_displayedDevices, value)) { _displayedDevices = value; RaisePropertyChanged("NoDevices"); RaisePropertyChanged("HasDevices"); RaisePropertyChanged("DisplayedDevices"); } } }

        CommonUserReturn _user;
        bool _showAll;
        bool _showHidden;
        bool _showConnectedOnly;
        bool _needToRefreshData;
        bool _loading;
        string _currentGroupId;
        CommonGroupResponse _currentGroup;
        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        IUserDialogs _userDialogs;
        ISessionService _session;

        public CommonUserReturn User { get { return _user; } set { if(!object.Equals(_user, value)) { _user = value; RaisePropertyChanged("User"); } } }
        public bool PageIsLoaded { get { return !_isLoading; } }
        public bool ShowLoadingSpinner { get { return _isLoading; } }
        public bool ShowAll { get { return _showAll; } set { if(_showAll != value) { _showAll = value; RaisePropertyChanged("ShowAll"); } } }
        public bool ShowHidden { get { return _showHidden; } set { if(_showHidden != value) { _showHidden = value; RaisePropertyChanged("ShowHidden"); } } }
        public bool ShowConnectedOnly { get { return _showConnectedOnly; } set { if(_showConnectedOnly != value) { _showConnectedOnly = value; RaisePropertyChanged("ShowConnectedOnly"); } } }
        public bool NeedToRefreshData { get { return _needToRefreshData; } set { if(_needToRefreshData != value) { _needToRefreshData = value; RaisePropertyChanged("NeedToRefreshData"); } } }
        public bool NoDevices { get { return DisplayedDevices != null && DisplayedDevices.Count < 1; } }
        public bool HasDevices { get { return DisplayedDevices != null && DisplayedDevices.Count > 0; } }
        /// <summary>
        /// Loading flag behind PageIsLoaded and ShowLoadingSpinner, which are always opposites; a
        /// change notifies both.
        /// </summary>
        bool _isLoading { get { return _loading; } set { if(_loading != value) { _loading = value; RaisePropertyChanged("PageIsLoaded"); RaisePropertyChanged("ShowLoadingSpinner"); RaisePropertyChanged("_isLoading"); } } }
        /// <summary>
        /// Null or empty means no group is selected, which makes _buildDisplayedDevices list
        /// devices from every group.
        /// </summary>
        string _selectedGroupId { get { return _currentGroupId; } set { if(!string.Equals(_currentGroupId, value)) { _currentGroupId = value; RaisePropertyChanged("_selectedGroupId"); } } }
        CommonGroupResponse _selectedGroup { get { return _currentGroup; } set { if(!object.Equals(_currentGroup, value)) { _currentGroup = value; RaisePropertyChanged("_selectedGroup"); } } }

        

        public AllDevicesPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;

            // Starts in the loading state with the connected-only filter, the same flags that
            // index 0 of the DevicesFilterChanged message sets.
            _isLoading = true;
            NeedToRefreshData = false;
            ShowAll = false;
            ShowHidden = false;
            ShowConnectedOnly = true;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            

            // initData must be null or a boxed bool, or the cast throws; only true sends
            // DevicesPageHasNavBar.
            bool? fadeDuringInit = (bool?)initData;
            if(fadeDuringInit != null) { if((bool)fadeDuringInit) { MessagingService.Current.SendMessage<bool>("DevicesPageHasNavBar", true); } }

            // Empty collections make NoDevices true rather than both flags false until the first
            // appearance fills them.
            this.Groups = new ObservableCollection<AllDevicesGroup>();
            this.DisplayedDevices = new ObservableCollection<DeviceWithGroup>();
        }

        void _SetIsLoading(bool isLoading)
        {
            _isLoading = isLoading;
            RaisePropertyChanged("PageIsLoaded");
            RaisePropertyChanged("ShowLoadingSpinner");
        }

        /// <summary>
        /// Builds the visible list: with no selected group it concatenates the filtered devices of
        /// every group in order; with a selection it filters only _selectedGroup's devices. In that
        /// second case the groups argument only decides emptiness, so a selection yields nothing
        /// once the group list is empty.
        /// </summary>
        ObservableCollection<DeviceWithGroup> _buildDisplayedDevices(ObservableCollection<AllDevicesGroup> groups)
        {
            var returnableDevices = new ObservableCollection<DeviceWithGroup>();

            // show all
            if (string.IsNullOrEmpty(_selectedGroupId))
            {
                if (groups.Count > 0)
                {
                    foreach (var allDevicesGroup in groups)
                    {
                        foreach (var oneDeviceInAGroup in _GetDevices(allDevicesGroup.Group.Devices, allDevicesGroup.Group))
                        {
                            returnableDevices.Add(oneDeviceInAGroup);
                        }
                    }
                }
                return returnableDevices;
            }

            // if nothing's found, pass back the empty array
            if (_selectedGroup == null || _selectedGroup.Devices == null || groups.Count < 1) { return returnableDevices; }

            return _GetDevices(_selectedGroup.Devices, _selectedGroup);
        }

        public Command OnAddGroupClicked { get { return new Command(async () => { await _LaunchNameModal(); }); } }

        public Command OnDeviceSelected
        {
            get
            {
                return new Command(device =>
                {
                    // Marks the groups as stale so the next ViewIsAppearing, after returning from
                    // the device page, loads them with force true.
                    NeedToRefreshData = true;
                    CoreMethods.PushPageModel<DevicePageModel>(device, false, true);
                });
            }
        }

        public Command OnGroupSelected
        {
            get
            {
                return new Command(async listViewRef =>
                {
                    // The command parameter is expected to be the SfListView itself; no selection
                    // clears both group fields so the rebuild lists devices from all groups.
                    var listview = listViewRef as SfListView;

                    if (listview.SelectedItems.Count < 1)
                    {
                        _selectedGroup = null;
                        _selectedGroupId = null;
                    }
                    else
                    {
                        var selectedGroup = listview.SelectedItem as AllDevicesGroup;
                        _selectedGroup = selectedGroup.Group;
                        _selectedGroupId = _selectedGroup.Id;
                    }
                    DisplayedDevices = _buildDisplayedDevices(Groups);
                });
            }
        }

        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Index 0 shows connected, 1 disconnected, 2 hidden. Other indexes change no flags but
            // still rebuild the list. Made on every appearance and removed on every
            // disappearance, so one handler listens while the page shows.
            MessagingService.Current.Subscribe<int>("DevicesFilterChanged", (x, index) =>
            {
                if (index == 2)
                {
                    ShowAll = false;
                    ShowHidden = true;
                }
                else if (index == 0)
                {
                    ShowAll = false;
                    ShowConnectedOnly = true;
                    ShowHidden = false;
                }
                else if (index == 1)
                {
                    ShowAll = false;
                    ShowConnectedOnly = false;
                    ShowHidden = false;
                }

                // Raised explicitly as well, so bound views are told even when a setter saw no
                // change, e.g. index 2 leaves ShowConnectedOnly as it was.
                RaisePropertyChanged("ShowConnectedOnly");
                RaisePropertyChanged("ShowAll");
                RaisePropertyChanged("ShowHidden");

                DisplayedDevices = _buildDisplayedDevices(Groups);
            });

            _SetIsLoading(true);
            // Clears the selection id so the list rebuilt below starts from all groups.
            _selectedGroupId = null;
            try
            {
                // The user is read through the session cache under the key User without forcing;
                // its AccountId is needed for every group request below.
                User = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), 500, false);
            }
            catch (Exception)
            {
                // Without the user no groups can be asked for: the same alert as a failed group
                // load, and the spinner goes.
                await CoreMethods.DisplayAlert("Groups were not loaded.", "", "OK");
                _SetIsLoading(false);
                return;
            }
            // The force flag comes from NeedToRefreshData and is reset after use, so later
            // appearances go back to the cache until a device is opened again.
            Groups = await _refreshGroupInfo(NeedToRefreshData);
            NeedToRefreshData = false;
            DisplayedDevices = _buildDisplayedDevices(Groups);
            _SetIsLoading(false);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The subscription is made again on the next appearance.
            MessagingService.Current.Unsubscribe<int>("DevicesFilterChanged");
        }

        Task<string> _CreateNewGroup(ChangeNameCallback cnc)
        {
            // The returned task completes only when something holding the callback sets a result
            // on this source, so awaiting it waits for the name modal's outcome.
            var tcs = new TaskCompletionSource<string>();
            cnc.tcs = tcs;
            CoreMethods.PushPageModel<Modals.ChangeNameModalPageModel>(cnc, true, true);
            return tcs.Task;
        }

        ObservableCollection<DeviceWithGroup> _GetDevices(Collection<CommonGroupResponseDevices> devicesParam, CommonGroupResponse group)
        {
            var returnableDevices = new ObservableCollection<DeviceWithGroup>();
            
            // Filters connection state first, then visibility. With ShowConnectedOnly true a
            // device with Connected false is skipped; with it false Connected true is skipped;
            // Connected null passes both. ShowAll turns off both connection checks.
            foreach (var device in devicesParam)
            {
                

                // show connected only
                if (!ShowHidden && !ShowAll && ShowConnectedOnly)
                {
                    if (device.Connected.HasValue)
                    {
                        if (!device.Connected.Value)
                        {
                            // skip because it's disconnected
                            continue;
                        }
                    }
                }

                // show disconnected only
                if (!ShowHidden && !ShowAll && !ShowConnectedOnly)
                {
                    if (device.Connected.HasValue)
                    {
                        if (device.Connected.Value)
                        {
                            // skip because it's connected
                            continue;
                        }
                    }
                }

                // Captured per device so each listed entry can move that device to newGroup and
                // then reload the groups with force false.
                Action<CommonGroupResponse> ourChangeGroupStep = async (newGroup) =>
                {
                    await _dataFactory.UpdateDevice(device.Id, newGroup.Id, null, null, null, null);
                    this.Groups = await _refreshGroupInfo(false);
                };

                
                // show hidden devices only
                if (ShowHidden)
                {
                    if (device.Show.HasValue)
                    {
                        if (!device.Show.Value)
                        {
                            returnableDevices.Add(new DeviceWithGroup() { Group = group, Data = device, ChangeGroup = ourChangeGroupStep  });
                            continue;
                        }
                    }
                }

                // otherwise only visible devices, unless showing all
                if (ShowHidden || ShowAll || !device.Show.HasValue || !device.Show.Value)
                {
                    if (!ShowAll)
                    {
                        continue;
                    }
                }

                returnableDevices.Add(new DeviceWithGroup() { Group = group, Data = device, ChangeGroup = ourChangeGroupStep });
            }

            return returnableDevices;
        }

        async Task _LaunchNameModal()
        {
            var data = new ChangeNameCallback()
            {
                Title = "Create A New Group",
                Description = "What would you like to name this new Group?",
                CurrentName = "",
            };

            // Awaits the name entered in the modal; null or empty means no name was given and
            // nothing is created.
            var name = await _CreateNewGroup(data);

            if (string.IsNullOrEmpty(name)) { return; }

            try
            {
                _userDialogs.ShowLoading();
                // Creates the group under the user's account, then reloads with force true so the
                // new group is included.
                await _dataFactory.CreateGroupAsync(User.AccountId, name);
                Groups = await _refreshGroupInfo(true);
                _userDialogs.HideLoading();
            }
            catch (Exception err)
            {
                // The loading overlay is hidden on both paths before any alert is shown.
                _userDialogs.HideLoading();
                await _userDialogs.AlertAsync("Something went wrong while creating a new Group. Try again.");
            }
        }

        /// <summary>
        /// Retrieves all groups, based on the user.AccountId
        /// </summary>
        /// <returns>an observable collection containing the groups</returns>
        async Task<ObservableCollection<AllDevicesGroup>> _refreshGroupInfo(bool force)
        {
            // Filled while iterating, so a failure part way through still returns the groups added
            // before it, after the alert.
            var groups = new ObservableCollection<AllDevicesGroup>();
            try
            {
                // force is handed to the session cache under the key Groups; User must already be
                // loaded because its AccountId forms the request.
                var groupsAvailable = await _session.GetCachedAsync<Collection<CommonGroupResponse>>("Groups", _dataFactory.GetGroups(User.AccountId), 84000, force);
                foreach (var group in groupsAvailable)
                {
                    // Empty avatars get a default image name, set on the group objects the cache
                    // returned.
                    if (string.IsNullOrEmpty(group.Styles.Avatar)) { group.Styles.Avatar = "personGeneric.jpg"; }
                    // Each wrapper is told whether its Id equals the current selection id.
                    groups.Add(new AllDevicesGroup(group, _selectedGroupId == group.Id));
                }
            }
            catch (Exception e)
            {
                // Network failures are recognised only by these substrings in the inner
                // exception's message; they open the no-internet modal and return an empty list
                // without the alert.
                if (e.InnerException != null && e.InnerException.Message != null && (e.InnerException.Message.Contains("Network is unreachable") || e.InnerException.Message.Contains("NameResolutionFailure")))
                {
                    await CoreMethods.PushPageModel<Modals.NoInternetModalPageModel>(null, true, true);
                    return new ObservableCollection<AllDevicesGroup>();
                }
                await CoreMethods.DisplayAlert("Groups were not loaded.", "", "OK");
            }
            return groups;
        }

        
    }
}
