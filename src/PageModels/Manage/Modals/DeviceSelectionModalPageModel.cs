/*
 * Lets the user pick one device from the account's groups, hands it back through the
 * DeviceSelectionCallback given to Init, and closes the modal. Init loads the cached user, fetches
 * that account's groups into OrigGroups and builds Groups from them. Each later change to
 * hidden-device visibility or group collapse state rebuilds Groups from OrigGroups through
 * _getVisibleDevices, which reads ShouldShowHiddenDevices and _uncollapsedGroups. A tapped device
 * either goes straight to the callback or, when the callback asks for confirmation, is held in
 * SelectedDevice until OnDeviceSelected runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Newtonsoft.Json;
using BrivoNex.Helpers;
using BrivoNex.Models.Manage;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.Services;
using Xamarin.Forms;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class DeviceSelectionModalPageModel : FreshBasePageModel
    {
        ICommand _groupedDeviceSelectedCommand;
        public ICommand GroupedDeviceSelectedCommand {
            get => _groupedDeviceSelectedCommand;
            private set {
                if (Equals(_groupedDeviceSelectedCommand, value))
                    return;
                _groupedDeviceSelectedCommand = value;
                RaisePropertyChanged();
            }
        }

        ICommand _collapseGroupCommand;
        public ICommand CollapseGroupCommand {
            get => _collapseGroupCommand;
            private set {
                if (Equals(_collapseGroupCommand, value))
                    return;
                _collapseGroupCommand = value;
                RaisePropertyChanged();
            }
        }

        CommonGroupResponseDevices _selectedDevice;
        public CommonGroupResponseDevices SelectedDevice {
            get => _selectedDevice;
            set {
                if (Equals(_selectedDevice, value))
                    return;
                _selectedDevice = value;
                RaisePropertyChanged();
                // GetLastSeen is computed from SelectedDevice, so the view is told to re-read it
                // whenever the device changes.
                RaisePropertyChanged("GetLastSeen");
            }
        }

        bool _deviceIsSelected;
        public bool DeviceIsSelected {
            get => _deviceIsSelected;
            set {
                if (_deviceIsSelected == value)
                    return;
                _deviceIsSelected = value;
                RaisePropertyChanged();
                RaisePropertyChanged("DeviceIsNotSelected");
            }
        }

        public bool DeviceIsNotSelected {
            get => !DeviceIsSelected;
        }

        bool _shouldShowHiddenDevices = false;
        public bool ShouldShowHiddenDevices {
            get => _shouldShowHiddenDevices;
            set {
                if (_shouldShowHiddenDevices == value)
                    return;
                _shouldShowHiddenDevices = value;
                RaisePropertyChanged();
                // The two command properties are re-announced so their bindings fetch a fresh
                // Command from the getters.
                RaisePropertyChanged("OnShowHiddenDevicesClicked");
                RaisePropertyChanged("OnCollapseAllGroupsClicked");
            }
        }        


        /// <summary>
        /// Ids of groups shown expanded; a group whose id is absent is collapsed. It is created in
        /// Init before any load, since _getVisibleDevices and the header commands read it.
        /// </summary>
        private HashSet<string> _uncollapsedGroups;

        /// <summary>
        /// Groups as loaded, with every device. They are left unchanged and used as the source each
        /// time Groups is rebuilt.
        /// </summary>
        private Collection<CommonGroupResponse> OrigGroups;
        private Collection<CollapsableGroup> _groups;
        public Collection<CollapsableGroup> Groups {
            get => _groups;
            set {
                if (Equals(_groups, value))
                    return;

                _groups = value;
                RaisePropertyChanged();
                RaisePropertyChanged("OnShowHiddenDevicesClicked");
                RaisePropertyChanged("OnCollapseAllGroupsClicked");
            }
        }

        #region UI Labels
        string _showDevicesBtnMsg;
        public string ShowDevicesBtnMsg {
            get => _showDevicesBtnMsg;
            set {
                if (string.Equals(_showDevicesBtnMsg, value, StringComparison.Ordinal))
                    return;

                _showDevicesBtnMsg = value;
                RaisePropertyChanged();
            }
        }

        string _collapseGroupsBtnMsg;
        public string CollapseGroupsBtnMsg {
            get => _collapseGroupsBtnMsg;
            set {
                if (string.Equals(_collapseGroupsBtnMsg, value, StringComparison.Ordinal))
                    return;
                
                _collapseGroupsBtnMsg = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Commands
        public Command OnDeviceSelected {
            get => new Command(async() => {
                try {
                    // The callback runs before the modal is popped; if either step throws, the
                    // alert is shown and the modal stays open for another pick.
                    _Callback.Callback(SelectedDevice);
                    await CoreMethods.PopPageModel(true, true);  
                } catch(Exception) {
                    await _userDialogs.AlertAsync("Something went wrong. Try selecting your device again.");
                }
            });
        }

        /// <summary>
        /// Returns from the confirmation state to the device list with nothing selected.
        /// </summary>
        public Command OnShowDevices {
            get => new Command(() => {
                DeviceIsSelected = false;
                SelectedDevice = null;
            });
        }

        public Command OnCancelBtnClicked {
            get => new Command(() => {
                CoreMethods.PopPageModel(true, true);
            });
        }

        public Command OnCollapseAllGroupsClicked {
            get => new Command(() => {
                // If every group is expanded, emptying the set collapses all of them; otherwise
                // each group id is added to expand them all, and an id already in the set is left
                // as is.
                if (_AllGroupsAreExpanded(Groups)) {
                    _uncollapsedGroups = new HashSet<string>();
                    CollapseGroupsBtnMsg = "Expand All Groups";
                } else {
                    for (int i = 0; i < Groups.Count; i++) {
                        _uncollapsedGroups.Add(Groups[i].Data.Id);
                    }
                    CollapseGroupsBtnMsg = "Collapse All Groups";
                }
                // Rebuilt so each group's IsCollapsed follows the new set.
                Groups = _getVisibleDevices(OrigGroups);
            });
        }

        /// <summary>
        /// True when no group in the collection is collapsed, and also when the collection is
        /// empty.
        /// </summary>
        bool _AllGroupsAreExpanded(Collection<CollapsableGroup> groups) {
            for (int i = 0; i < groups.Count; i++) {
                if (groups[i].Data.Devices.Count >= 0) {
                    if (groups[i].IsCollapsed) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Toggles one group: an expanded group's id is removed and a collapsed group's id is
        /// added. Groups is then rebuilt, and the shared button label is set according to whether
        /// every group is now expanded.
        /// </summary>
        void OnGroupHeaderClicked(string groupId) {
            if (_uncollapsedGroups.Contains(groupId)) {
                _uncollapsedGroups.Remove(groupId);
            } else {
                _uncollapsedGroups.Add(groupId);
            }
            Groups = _getVisibleDevices(OrigGroups);

            if (_AllGroupsAreExpanded(Groups)) {
                CollapseGroupsBtnMsg = "Collapse All Groups";
            } else {
                CollapseGroupsBtnMsg = "Expand All Groups";
            }
        }

        /// <summary>
        /// Flips whether hidden devices are listed, sets the label to the action the next tap would
        /// take, and rebuilds Groups.
        /// </summary>
        public Command OnShowHiddenDevicesClicked {
            get => new Command(() => {
                ShouldShowHiddenDevices = !ShouldShowHiddenDevices;
                if (ShouldShowHiddenDevices) {
                    ShowDevicesBtnMsg = "Hide Hidden Devices";
                } else {
                    ShowDevicesBtnMsg = "Show Hidden Devices";
                }
                Groups = _getVisibleDevices(OrigGroups);
            });
        }

        /// <summary>
        /// Builds the displayed groups without changing origGroups: each group and device is copied
        /// by a JSON round trip, so replacing group.Devices below affects only the copy. A null
        /// input gives an empty collection. Every group is kept, even one left with no devices.
        /// </summary>
        private Collection<CollapsableGroup> _getVisibleDevices(Collection<CommonGroupResponse> origGroups) {
            var groups = new Collection<CollapsableGroup>();
            if (origGroups == null) {
                return groups;
            }
            for (int i = 0; i < origGroups.Count; i++) {
                var innerDevices = new Collection<CommonGroupResponseDevices>();
                var group = JsonConvert.DeserializeObject<CommonGroupResponse>(origGroups[i].ToJson());
                for (int j = 0; j < group.Devices.Count; j++) {
                    var device = JsonConvert.DeserializeObject<CommonGroupResponseDevices>(group.Devices[j].ToJson());

                    bool shouldAdd = false;

                    // A device counts as visible only when AutoShow and Show are both set and both
                    // true. For example, AutoShow true with Show false or null is hidden.
                    if (device.AutoShow != null) {
                        if (device.Show != null) {
                            shouldAdd = device.AutoShow.Value && device.Show.Value;
                        }
                    }
                    
                    // While ShouldShowHiddenDevices is true, hidden devices are listed too, so
                    // every device is added.
                    if (shouldAdd || (!shouldAdd && ShouldShowHiddenDevices)) {
                        innerDevices.Add(device);
                    }
                }
                group.Devices = innerDevices;
                // IsCollapsed is looked up by group id in _uncollapsedGroups.
                groups.Add(
                    new CollapsableGroup() {
                        Data = group,
                        IsCollapsed = !_uncollapsedGroups.Contains(group.Id)
                    }
                );
            }
            return groups;
        }
        #endregion
        public DeviceSelectionModalPageModel(
            IAuthHelper authHelper,
            IDataFactory dataFactory,
            ISessionService session,
            IUserDialogs userDialogs
        )
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// async void, so callers do not wait for the load. initData is cast to
        /// DeviceSelectionCallback; any other type throws InvalidCastException.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            _Callback = (DeviceSelectionCallback)initData;

            ShouldShowHiddenDevices = false;

            // State is reset before loading so that bindings and _getVisibleDevices have non-null
            // collections and an empty expanded set before loadStuff fills them.
            OrigGroups = new Collection<CommonGroupResponse>();
            Groups = new Collection<CollapsableGroup>();
            _uncollapsedGroups = new HashSet<string>();
            ShowDevicesBtnMsg = "Show Hidden Devices";
            CollapseGroupsBtnMsg = "Collapse All Groups";

            // Both commands take a parameter from the view: the tapped DisplayedDevice, and the
            // tapped group's id.
            GroupedDeviceSelectedCommand = new Command<DisplayedDevice>(OnGroupedDeviceSelected);
            CollapseGroupCommand = new Command<string>(OnGroupHeaderClicked);

            // The loading indicator covers the user and group fetch.
            _userDialogs.ShowLoading();
            await loadStuff();
            _userDialogs.HideLoading();

            // Once loading ends, the list view is shown with nothing selected.
            DeviceIsSelected = false;
            SelectedDevice = null;
        }

        /// <summary>
        /// Formats the selected device's LastHeartbeat as month/day/year with a 12-hour time and an
        /// AM/PM marker. A null device, a null heartbeat, or text that DateTime.Parse rejects all
        /// end in the catch and give "N/A".
        /// </summary>
        public string GetLastSeen {
            get {
                try {
                    DateTime time = DateTime.Parse(SelectedDevice.LastHeartbeat);
                    return time.ToString("MM/dd/yyyy hh:mm tt");
                } catch (Exception _) {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Loads the signed-in user through the session cache under "User", with no expiration
        /// passed, then fetches that account's groups. A failed user load or a missing account id
        /// shows an alert and leaves both lists empty.
        /// </summary>
        async Task loadStuff() {
            CommonUserReturn userInfo;
            try {
                userInfo = await
                _session.GetCachedAsync<CommonUserReturn>(key: "User",
                                                          getDataAsync: _dataFactory.GetAuthenticatedUser(CredType.USER),
                                                          secondsTilExpiration: null);

            } catch (Exception e) {
                await CoreMethods.DisplayAlert("User Load Failed", "Error", "OK");
                return;
            }

            // If this person doesn't have an account ID, they need one
            if (userInfo.AccountId == null || userInfo.AccountId.Length <= 0)
            {
                _userDialogs.Alert("You don't have an account yet!");
                return;
            }

            OrigGroups = await _refreshGroupInfo(userInfo.AccountId);
            // Every group starts expanded, which matches the "Collapse All Groups" label set in
            // Init.
            for (int i = 0; i < OrigGroups.Count; i++) {
                _uncollapsedGroups.Add(OrigGroups[i].Id);
            }
            Groups = _getVisibleDevices(OrigGroups);

            return;
        }

        /// <summary>
        /// Fetches groups for the account id and caches them under "Groups". Only ApiException is
        /// handled: an unreachable network pushes the no-internet modal and returns an empty
        /// collection, and any other API error shows an alert and returns the empty collection
        /// created above. Other exceptions reach the caller.
        /// </summary>
        async Task<Collection<CommonGroupResponse>> _refreshGroupInfo(string id)
        {
            Collection<CommonGroupResponse> groups = new Collection<CommonGroupResponse>();

            try
            {
                groups = await _dataFactory.GetGroups(id, CredType.USER);
                _session.SetCache("Groups", groups);
            }
            catch (ApiException e)
            {
                if (e.InnerException?.Message?.Contains("Network is unreachable") == true)
                {
                    await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true, true);
                    return new Collection<CommonGroupResponse>();
                }
                else
                {
                    await CoreMethods.DisplayAlert("Groups were not loaded.", "", "OK");
                }
            }

            return groups;
        }

        /// <summary>
        /// Receives the tapped row; its Device.Data is the device that gets handed back.
        /// </summary>
        void OnGroupedDeviceSelected(DisplayedDevice displayedDevice) {
            SelectedDevice = displayedDevice.Device.Data;

            // With AddConfirmation, the view switches to the confirmation state and waits for
            // OnDeviceSelected; without it, the device is returned at once.
            if (_Callback.AddConfirmation) {
                DeviceIsSelected = true;
            }
            else {
                OnDeviceSelected.Execute(this);
            }
        }

        /// <summary>
        /// Set from initData in Init. It holds the function that receives the chosen device and the
        /// AddConfirmation flag.
        /// </summary>
        DeviceSelectionCallback _Callback;

        #region Fields
        IAuthHelper _authHelper;
        IDataFactory _dataFactory;
        ISessionService _session;
        IUserDialogs _userDialogs;
        #endregion Fields
    }
}
