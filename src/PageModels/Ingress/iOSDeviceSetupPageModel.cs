using System;
using System.Collections.Generic;
using System.Linq;
using FreshMvvm;
using FormsToolkit;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using BrivoNex.Models.Manage;
using Xamarin.Forms;
using System.Windows.Input;
using BrivoNex.Models;
using IO.Swagger.Model;
using Newtonsoft.Json;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.Services;
using System.Threading.Tasks;
using BrivoNex.Helpers;
using BrivoNex.PageModels.Manage.Modals;

namespace BrivoNex.PageModels.Ingress
{
    /// <summary>
    /// Lets the user pick a registered device from the account's groups or type a MAC, then
    /// registers it. Group display state is rebuilt from OrigGroups on every change, never edited
    /// in place.
    /// </summary>
    public class iOSDeviceSetupPageModel : FreshBasePageModel
    {
        #region private fields
        private ICommand _GroupedDeviceSelectedCommand;
        private ICommand _CollapseGroupCommand;
        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private ISessionService _session;
        private IUserDialogs _userDialogs;

        // To keep track of the original Groups information we fetched from the back-end
        // Since it is hard to make copies of these Groups while maintaining their type and
        // may features, instead we just make changes to this OrigGroups variable, and use
        // a helper function to get the filtered Groups that should be displayed at any point in time.
        Collection<CommonGroupResponse> OrigGroups;

        // To keep track of which groups are collapsed and which are not. Initially should
        // be populated with all existing groups so none start as collapsed.
        HashSet<string> _uncollapsedGroups;

        private CommonGroupResponseDevices _SelectedDevice;
        private bool _DeviceIsSelected = false;
        private string mac;

        private bool _ShouldShowHiddenDevices = false;

        // The Groups loaded from the group endpoint, Distinguished as collapsed or expanded
        private Collection<CollapsableGroup> _Groups;

        private string _ShowDevicesBtnMsg;
        private string _CollapseGroupsBtnMsg;
        #endregion

        #region properties
        public ICommand GroupedDeviceSelectedCommand {
            get { return _GroupedDeviceSelectedCommand; }
            private set {
                if (Equals(_GroupedDeviceSelectedCommand, value))
                    return;

                _GroupedDeviceSelectedCommand = value;
                RaisePropertyChanged();
            }
        }
        public ICommand CollapseGroupCommand {
            get { return _CollapseGroupCommand; }
            private set {
                if (Equals(_CollapseGroupCommand, value))
                    return;

                _CollapseGroupCommand = value;
                RaisePropertyChanged();
            }
        }
        public CommonGroupResponseDevices SelectedDevice {
            get { return _SelectedDevice; }
            set {
                if (Equals(_SelectedDevice, value))
                    return;
                _SelectedDevice = value;
                // GetLastSeen is computed from SelectedDevice, so bindings to it must refresh
                // whenever the selection changes.
                RaisePropertyChanged("GetLastSeen");
                RaisePropertyChanged();
            }
        }
        public bool DeviceIsSelected {
            get { return _DeviceIsSelected; }
            set {
                if (_DeviceIsSelected == value)
                    return;

                _DeviceIsSelected = value;
                // DeviceIsNotSelected has no backing field, so it only updates in the view because
                // of this explicit notification.
                RaisePropertyChanged("DeviceIsNotSelected");
                RaisePropertyChanged();
            }
        }
        public bool DeviceIsNotSelected { get { return !DeviceIsSelected; } }

        /**
         * This is the equivalent of the 'mac' value in the parent one mac setup wizard page.
         * It is bound the text entry box where you can type the mac of your device manually.
         * When the device is selected from the groups view, this variable is also set to the 
         * selected device's mac.
         */
        public string MAC {
            get { return mac; }
            set {
                if (string.Equals(mac, value, StringComparison.Ordinal))
                    return;
                mac = value;
                RaisePropertyChanged();
            }
        }


        public bool ShouldShowHiddenDevices {
            get { return _ShouldShowHiddenDevices; }
            set {
                if (_ShouldShowHiddenDevices == value)
                    return;

                _ShouldShowHiddenDevices = value;
                // These command properties return a new Command on each get, so raising them makes
                // bound buttons pick up fresh instances.
                RaisePropertyChanged("OnCollapseAllGroupsClicked");
                RaisePropertyChanged("OnShowHiddenDevicesClicked");

                RaisePropertyChanged();
            }
        }
        public Collection<CollapsableGroup> Groups {
            get { return _Groups; }
            set {
                if (Equals(_Groups, value))
                return;

                _Groups = value;
                RaisePropertyChanged("OnCollapseAllGroupsClicked");
                RaisePropertyChanged();
            }
        }

        public string ShowDevicesBtnMsg {
            get { return _ShowDevicesBtnMsg; }
            set {
                if (string.Equals(_ShowDevicesBtnMsg, value, StringComparison.Ordinal))
                    return;
                _ShowDevicesBtnMsg = value;
                RaisePropertyChanged();
            }
        }
        public string CollapseGroupsBtnMsg {
            get { return _CollapseGroupsBtnMsg; }
            set {
                if (string.Equals(_CollapseGroupsBtnMsg, value, StringComparison.Ordinal))
                    return;
                _CollapseGroupsBtnMsg = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        public iOSDeviceSetupPageModel(IAuthHelper authHelper, IDataFactory dataFactory, ISessionService sessionService, IUserDialogs userDialogs)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _session = sessionService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// async void, so exceptions from loadStuff cannot be awaited by the caller. The loading
        /// dialog is hidden only after loadStuff returns, including its early-return paths.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            ShouldShowHiddenDevices = false;

            // Establish local state
            OrigGroups = new System.Collections.ObjectModel.Collection<CommonGroupResponse>();
            // Groups is set to an empty collection before the load so the list binding never sees
            // null while the fetch is running.
            Groups = new Collection<CollapsableGroup>();

            // Don't wipe out the existing mac on subsequent page loads (like when you're coming back from picking a different tab, etc)
            MAC = LocalSettings.LoginMAC;

            // Starts empty and is filled with every group id once groups load, so every group
            // begins expanded.
            _uncollapsedGroups = new HashSet<string>();
            ShowDevicesBtnMsg = "Show Hidden Devices";
            CollapseGroupsBtnMsg = "Collapse All Groups";

            // Establish click commands that rely on async function and parameters
            GroupedDeviceSelectedCommand = new Command<DisplayedDevice>(OnGroupedDeviceSelected);
            CollapseGroupCommand = new Command<string>(OnGroupHeaderClicked);

            _userDialogs.ShowLoading(null);

            await loadStuff();

            _userDialogs.HideLoading();

            // Reset after the load so the page always opens on the group list rather than on a
            // previously selected device's details.
            DeviceIsSelected = false;
            SelectedDevice = null;
        }

        /// <summary>
        /// Any parse failure, including a null SelectedDevice or LastHeartbeat, yields "N/A"
        /// instead of throwing into the binding. Example: 2019-03-05T14:07:00 becomes 03/05/2019
        /// 02:07 PM.
        /// </summary>
        public string GetLastSeen {
            get {
                try {
                    DateTime heartbeat = DateTime.Parse(SelectedDevice.LastHeartbeat);
                    return heartbeat.ToString("MM/dd/yyyy hh:mm tt");
                } catch (Exception) {
                    return "N/A";
                }
            }
        }

        async Task loadStuff()
        {
            CommonUserReturn userInfo;
            try {
                userInfo = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
            } catch (Exception e) {
                await CoreMethods.DisplayAlert("User Load Failed", "Error", "OK");
                return;
            }

            // A missing or empty AccountId stops the load here, leaving Groups empty, because the
            // group endpoint is keyed by account id.
            if (userInfo.AccountId == null || userInfo.AccountId.Length <= 0) {
                _userDialogs.Alert("You don't have an account yet!", null, null);
                return;
            }

            // Populate the groups, those previously collapsed will remain collapsed
            OrigGroups = await _refreshGroupInfo(userInfo.AccountId);

            // Establish the default groups state as uncollapsed
            for (int i = 0; i < OrigGroups.Count; i++)
                _uncollapsedGroups.Add(OrigGroups[i].Id);

            // Fill the Groups property, and be sure to hide HIDDEN devices (they will display the hidden devices button
            Groups = _getVisibleDevices(OrigGroups);
            return;
        }

        /// <summary>
        /// Always returns a collection, never null. A network-unreachable error shows the
        /// no-internet modal and returns an empty collection. Other failures alert and return
        /// whatever groups holds, which is the initial empty collection unless the fetch itself
        /// succeeded.
        /// </summary>
        async Task<Collection<CommonGroupResponse>> _refreshGroupInfo(string id)
        {
            Collection<CommonGroupResponse> groups = new Collection<CommonGroupResponse>();
            try {
                groups = await _dataFactory.GetGroups(id, CredType.USER);
                // The cache is written only after a successful fetch, so a failed load leaves the
                // previously cached groups in place.
                _session.SetCache<Collection<CommonGroupResponse>>("Groups", groups);
            } catch (Exception e) {
                if (e.InnerException?.Message?.Contains("Network is unreachable") == true) {
                    await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true, true);
                    return new Collection<CommonGroupResponse>();
                } else {
                    await CoreMethods.DisplayAlert("Groups were not loaded.", "", "OK");
                }
            }
            return groups;
        }

        void OnGroupedDeviceSelected(DisplayedDevice displayedDevice)
        {
            // MAC is set before DeviceIsSelected so the details view already shows the chosen
            // address when it appears.
            MAC = displayedDevice.Device.Data.Mac;
            SelectedDevice = displayedDevice.Device.Data;
            DeviceIsSelected = true;
        }

        #region commands for button press

        public Command OnEnterMAC
        {
            get
            {
                return new Command(async () =>
                {
                    try {
                        // The typed or selected MAC is passed as-is. Any exception from
                        // registration, not only a bad format, ends up in this same alert.
                        await DeviceSetupHelper.FinishRegistration(MAC, _session, _authHelper, _dataFactory, CoreMethods, true, true);
                    } catch (Exception e) {
                        // Can't find another device, show a message
                        await _userDialogs.AlertAsync("Something went wrong. Are you sure you entered a correct MAC address? Make sure it is formated similar to the following: 34:A0:8A:2E:85:6E");
                    }
                });
            }
        }

        public Command OnShowDevices
        {
            get
            {
                return new Command(() =>
                {
                    DeviceIsSelected = false;
                    SelectedDevice = null;
                });
            }
        }

        public Command OnCantFindBtnClicked
        {
            get
            {
                return new Command(() =>
                {
                    // The current modal is popped before the settings page is pushed, so the two
                    // setup pages replace each other rather than stack.
                    CoreMethods.PopPageModel(modal: true, animate: false);
                    CoreMethods.PushPageModel<iOSDeviceSetupSettingsPageModel>(false, true, true);
                });
            }
        }

        public Command OnCollapseAllGroupsClicked
        {
            get
            {
                return new Command(() =>
                {
                    // Collapsing clears the whole set. Expanding adds the ids of every currently
                    // displayed group.
                    if (_AllGroupsAreExpanded(Groups))
                    {
                        _uncollapsedGroups = new HashSet<string>();
                        CollapseGroupsBtnMsg = "Expand All Groups";
                    } else
                    {
                        for (int i = 0; i < Groups.Count; i++)
                            _uncollapsedGroups.Add(Groups[i].Data.Id);
                        CollapseGroupsBtnMsg = "Collapse All Groups";
                    }

                    Groups = _getVisibleDevices(OrigGroups);
                    return;
                });
            }
        }

        /// <summary>
        /// True when no displayed group is collapsed. An empty list counts as all expanded.
        /// </summary>
        private bool _AllGroupsAreExpanded(Collection<CollapsableGroup> groups)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                CollapsableGroup group = groups[i];

                // Count is never negative, so this check never skips a group.
                if (group.Data.Devices.Count < 0)
                    continue;

                if (group.IsCollapsed) 
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Toggles one group. The whole list is then rebuilt and the collapse-all label re-derived,
        /// so the label stays in step after individual taps.
        /// </summary>
        void OnGroupHeaderClicked(string groupId)
        {
            if (_uncollapsedGroups.Contains(groupId))
                _uncollapsedGroups.Remove(groupId);
            else
                _uncollapsedGroups.Add(groupId);

            Groups = _getVisibleDevices(OrigGroups);
            if (_AllGroupsAreExpanded(Groups)) 
                CollapseGroupsBtnMsg = "Collapse All Groups";
            else
                CollapseGroupsBtnMsg = "Expand All Groups";
        }

        public Command OnShowHiddenDevicesClicked
        {
            get
            {
                return new Command(() =>
                {
                    ShouldShowHiddenDevices = !ShouldShowHiddenDevices;

                    if (ShouldShowHiddenDevices)
                        ShowDevicesBtnMsg = "Hide Hidden Devices";
                    else
                        ShowDevicesBtnMsg = "Show Hidden Devices";

                    Groups = _getVisibleDevices(OrigGroups);
                });
            }
        }

        /// <summary>
        /// Builds display copies via a JSON round-trip so filtering Devices never mutates
        /// OrigGroups. A device shows only when AutoShow and Show are both present and true.
        /// Otherwise it is listed only while hidden devices are shown.
        /// </summary>
        private Collection<CollapsableGroup> _getVisibleDevices(Collection<CommonGroupResponse> origGroups)
        {
            Collection<CollapsableGroup> collapsableGroups = new Collection<CollapsableGroup>();

            if (origGroups == null)
                return collapsableGroups;

            // Iterate over all the groups
            for (int g = 0; g < origGroups.Count; g++)
            {
                // This is the new device array (for each group)
                Collection<CommonGroupResponseDevices> newDevices = new Collection<CommonGroupResponseDevices>();

                // Make a copy of the curent group
                CommonGroupResponse thisGroup = JsonConvert.DeserializeObject<CommonGroupResponse>(origGroups[g].ToJson());

                for (int i = 0; i < thisGroup.Devices.Count; i++)
                {
                    // Make a copy of each device from this group
                    CommonGroupResponseDevices thisDevice = JsonConvert.DeserializeObject<CommonGroupResponseDevices>(thisGroup.Devices[i].ToJson());

                    // If the device is automatically visible and it's "Show" status
                    // is set to visible
                    bool shouldShow = false;
                    if (thisDevice.AutoShow.HasValue)
                    {
                        if (thisDevice.Show.HasValue)
                            shouldShow = thisDevice.AutoShow.Value && thisDevice.Show.Value;
                    }

                    // Add either way depending on the "Show Hidden Devices" option
                    if (shouldShow || (!shouldShow && ShouldShowHiddenDevices))
                        newDevices.Add(thisDevice);
                }

                // Update the devices list
                thisGroup.Devices = newDevices;

                // Collapse state comes from the id set, so it survives every rebuild, including
                // show/hide toggles.
                collapsableGroups.Add(new CollapsableGroup
                {
                    Data = thisGroup,
                    IsCollapsed = !_uncollapsedGroups.Contains(thisGroup.Id)
                });
            }

            return collapsableGroups;
        }


        #endregion





    }
}
