/*
 * Backs a single-device screen. Init receives the device-with-group object, fills the display
 * fields from its data, checks the do-not-track entitlement and adds the chart points. Each
 * command that changes the device sends a partial update through the data factory. Only after the
 * call returns does it copy the accepted value onto the local Device.Data and raise change
 * notifications, so bindings refresh. Every one of these except the name edit shares the
 * CommunicatingWithServer flag, so a tap made while another update is in flight is ignored rather
 * than queued. The group and name edits open modal pages that hand the result back by callback or
 * by task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using IO.Swagger.Client;
using FreshMvvm;
using BrivoNex.CustomClasses;
using BrivoNex.Models.Manage;
using Xamarin.Forms;
using BrivoNex.Services;
using BrivoNex.PageModels.Manage.Modals;
using System.Linq;
using Xamarin;

namespace BrivoNex.PageModels.Manage
{
    public class DevicePageModel : FreshBasePageModel
    {

        private IAuthHelper _authHelper;
        private IDataFactory _dataFactory;
        private IUserDialogs _userDialogs;
        private ISessionService _session;

        /// <summary>
        /// Busy flag shared by the group, hide, unhide, pause, unpause and history-tracking
        /// updates. It is set before the server call and cleared in finally, so a call that throws
        /// still releases it.
        /// </summary>
        private bool CommunicatingWithServer = false;
        /// <summary>
        /// Counts failed name updates since Init and picks the wording of the next failure alert.
        /// No code path resets it after a success.
        /// </summary>
        private int _errCount;

        /// <summary>
        /// Inverse of the device's DoNotTrack flag. Init and _SetDoNotTrack write this field
        /// directly, so loading or confirming a value does not go back through the
        /// DeviceTracksHistory setter and start another server call.
        /// </summary>
        private bool _deviceTracksHistory;

        private List<BandwidthDataPoint> _bandwidthDeviceData;
        public List<BandwidthDataPoint> BandwidthDeviceData
        {
            get => _bandwidthDeviceData;
            set
            {
                // List does not override Equals, so this only skips reassigning the same instance.
                // Items added to the current list, as Init does, go through no setter and raise no
                // change.
                if (Equals(_bandwidthDeviceData, value))
                {
                    return;
                }

                _bandwidthDeviceData = value;
                RaisePropertyChanged(nameof(BandwidthDeviceData));
            }
        }

        private DeviceWithGroup _device;
        public DeviceWithGroup Device
        {
            get => _device;
            set
            {
                if (Equals(_device, value))
                {
                    return;
                }

                _device = value;
                // IsDeviceHidden and IsDevicePaused read through Device, so they are raised with
                // it. OnLimitsTapped is raised too because its command builds its URL from
                // Device.Group.
                RaisePropertyChanged(nameof(IsDeviceHidden));
                RaisePropertyChanged(nameof(IsDevicePaused));
                RaisePropertyChanged(nameof(OnLimitsTapped));
                RaisePropertyChanged(nameof(Device));
            }
        }

        private bool _deviceCanConnect;
        public bool DeviceCanConnect
        {
            get => _deviceCanConnect;
            set
            {
                if (_deviceCanConnect == value)
                {
                    return;
                }

                _deviceCanConnect = value;
                RaisePropertyChanged(nameof(DeviceCanConnect));
            }
        }

        private string _uptime;
        public string Uptime
        {
            get => _uptime;
            set
            {
                if (string.Equals(_uptime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _uptime = value;
                RaisePropertyChanged(nameof(Uptime));
            }
        }

        private string _lastSeen;
        public string LastSeen
        {
            get => _lastSeen;
            set
            {
                if (string.Equals(_lastSeen, value, StringComparison.Ordinal))
                {
                    return;
                }

                _lastSeen = value;
                RaisePropertyChanged(nameof(LastSeen));
            }
        }

        /// <summary>
        /// Reads the nullable Show flag with .Value, so it throws when Device is unset or Show is
        /// null. A binding that reads it before Init runs hits that case.
        /// </summary>
        public bool IsDeviceHidden
        {
            get => !Device.Data.Show.Value;
        }

        public bool IsDevicePaused
        {
            // Same rule as IsDeviceHidden: it needs Device and a non-null Enabled flag.
            get => !Device.Data.Enabled.Value;
        }

        private bool _allowDoNotTrack;
        public bool AllowDoNotTrack
        {
            get => _allowDoNotTrack;
            set
            {
                if (_allowDoNotTrack == value)
                {
                    return;
                }
                _allowDoNotTrack = value;
                // Re-raises the command so its binding picks up a fresh instance. The command
                // itself reads AllowDoNotTrack each time it runs.
                RaisePropertyChanged(nameof(OnDoNotTrackTapped));
                RaisePropertyChanged(nameof(AllowDoNotTrack));
            }
        }

        private double _totalUpload;
        public double TotalUpload
		{
            get => _totalUpload;
            set
            {
                if (_totalUpload == value)
                {
                    return;
                }
                _totalUpload = value;
                RaisePropertyChanged(nameof(TotalUpload));
            }
        }
        
        private double _totalDownload;
        public double TotalDownload
        {
            get => _totalDownload;
            set
            {
                if (_totalDownload == value)
                {
                    return;
                }
                _totalDownload = value;
                RaisePropertyChanged(nameof(TotalDownload));
            }

        }

        public bool DeviceTracksHistory
        {
            get => _deviceTracksHistory;
            set
            {
                if (_deviceTracksHistory == value)
                {
                    return;
                }

                // Starts the server update without awaiting the returned task, and leaves the
                // backing field unchanged here. The notifications below therefore fire before the
                // server answers and still report the old value. _SetDoNotTrack raises
                // DeviceTracksHistory again once the change is accepted.
                _SetDoNotTrack(value);
                RaisePropertyChanged(nameof(OnDoNotTrackTapped));
                RaisePropertyChanged(nameof(DeviceTracksHistory));
            }
        }

        public DevicePageModel(IAuthHelper authHelper, IDataFactory dataFactory, IUserDialogs userDialogs, ISessionService session)
        {
            _authHelper = authHelper;
            _dataFactory = dataFactory;
            _userDialogs = userDialogs;
            _session = session;

            BandwidthDeviceData = new List<BandwidthDataPoint>();

            // Fixed starting totals; no other code in this class writes either property.
            TotalUpload = 985;
            TotalDownload = 3695;
        }

        /// <summary>
        /// Runs as async void, so the page does not wait for the entitlement check. AllowDoNotTrack
        /// stays false until that check returns, and the chart points are added only after it.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            Device = (DeviceWithGroup)initData;
            LastSeen = Tools.FormatISO(Device.Data.LastHeartbeat, "MM / dd / yyyy h: mm tt");
            // Set through the field rather than the property, so opening the page sends no
            // tracking update to the server.
            _deviceTracksHistory = !Device.Data.DoNotTrack.Value;

            DeviceCanConnect = false;
            _errCount = 0;

            // Assigning through the property also re-raises OnDoNotTrackTapped. Whether the tap
            // toggles tracking or shows the upgrade alert depends on this value.
            AllowDoNotTrack = await Entitlements.AllowDoNotTrackAsync();

            // Fixed sample points for the bandwidth chart; each point is built from a timestamp, a
            // download near downloadBase or about 50, and an upload near uploadBase.
            double uploadBase = 50;
            double downloadBase = 230;

            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 16, 12, 35, 0), downloadBase + 0.3, uploadBase));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 16, 3, 27, 40), downloadBase + 1.2, uploadBase + 1));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 17, 5, 35, 0), downloadBase - 0.1, uploadBase - 1));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 17, 0, 0, 0), 53.3, uploadBase - 2));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 17, 0, 0, 0), 50.4, uploadBase + 3));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 16, 0, 0, 0), 50.5, uploadBase + 7));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 16, 0, 0, 0), 52.0, uploadBase + 5));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 16, 0, 0, 0), 48.2, uploadBase + 5));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 11, 0, 0, 0), 47.0, uploadBase - 1));
            BandwidthDeviceData.Add(new BandwidthDataPoint(new DateTime(2018, 10, 9, 0, 0, 0), 50.6, uploadBase - 5));
        }
       
        string _GetUptime(DateTime givenTime)
        {
            var uptime = DateTime.Now - givenTime;
            return uptime.ToString("YY DD HH mm ss");
        }

        public Command EditImageClicked
        {
            get
            {
                return new Command(() => {
                });
            }
        }


        public Command OnDetailsTapped
        {
            get
            {
                return new Command(async () => {

                    // FreshMvvm's modal and animate flags are both false, so the details page is
                    // pushed onto the normal navigation stack without animation.
                    await CoreMethods.PushPageModel<DeviceDetailsModalPageModel>(Device, false, false);
                });
            }
        }


        public Command OnDoNotTrackTapped
        {
            get
            {
                return new Command(() => {
                    // With the entitlement, the toggle goes through the DeviceTracksHistory
                    // setter, which starts the server update. Without it, nothing changes and the
                    // user only sees the alert.
                    if (AllowDoNotTrack)
                    {
                        DeviceTracksHistory = !_deviceTracksHistory;
                        return;
                    }
                    _userDialogs.Alert("With a Plus account you can turn off history tracking on any device.");
                });
            }
        }


        public Command OnSelectGroupTapped
        {
            get
            {
                return new Command(async () => {

                    // The picker gets _ChangeGroup as its callback and calls it with the chosen
                    // group. The page is pushed modally without animation.
                    await CoreMethods.PushPageModel<GroupSelectModalPageModel>(
                        new GroupSelectCallback {
                            Callback = _ChangeGroup
                        }, true, false);
                });
            }
        }


        /// <summary>
        /// Called back from the group picker. The server call is awaited on the caller's thread,
        /// so the picker closes at once and the group shows once the server has accepted it.
        /// </summary>
        private async void _ChangeGroup(CommonGroupResponse group)
        {
            // A group chosen while another update is running is dropped with no message.
            if (CommunicatingWithServer)
            {
                return;
            }

            try
            {
                CommunicatingWithServer = true;
                // The calls in this class pass values positionally: group, name, enabled, shown,
                // then do-not-track. Only the group slot is filled here.
                await _dataFactory.UpdateDevice(Device.Data.Id, group.Id, null, null, null, null);
                // The local group changes only after the server call returns, so a failure leaves
                // the old group showing.
                Device.Group = group;
                RaisePropertyChanged(nameof(Device));
            }
            catch (Exception ex)
            {
                _userDialogs.Alert("Device's Group could not be changed.");
            }
            finally
            {
                CommunicatingWithServer = false;
            }
        }

        public Command OnHideDeviceClicked
        {
            get
            {
                return new Command(async () => {
                    if (CommunicatingWithServer)
                        return;
                    try {
                        CommunicatingWithServer = true;                         
                        // False goes in the shown slot, the same slot the unhide command sets to
                        // true. The local flag flips only on success.
                        await _dataFactory.UpdateDevice(Device.Data.Id, null, null, null, false, null);
                        Device.Data.Show = false;
                        RaisePropertyChanged(nameof(Device));
                        // Changing Device.Data does not go through the Device setter, so
                        // IsDeviceHidden has to be raised here by hand.
                        RaisePropertyChanged(nameof(IsDeviceHidden));
                    } catch (Exception ex) {
                        _userDialogs.Alert("Device hidden status could not be updated.");
                    } finally {
                        CommunicatingWithServer = false;
                    }
                });
            }
        }


        public Command OnNameTapped
        {
            get
            {
                return new Command(async () => {
                    await _LaunchNameModal();
                });
            }
        }


        /// <summary>
        /// Hands the modal a TaskCompletionSource inside the callback object and returns its task.
        /// The task finishes only when the modal sets a result, so callers wait for the user's
        /// answer rather than for the push, which is not awaited.
        /// </summary>
        private Task<string> _ChangeName(ChangeNameCallback cnc)
        {
            var tcs = new TaskCompletionSource<string>();
            cnc.tcs = tcs;
            CoreMethods.PushPageModel<ChangeNameModalPageModel>(cnc, true, true);
            return tcs.Task;
        }


        private async Task _LaunchNameModal()
        {
            var cnc = new ChangeNameCallback {
                Title = "Device Name",
                Description = "You may update the device name to something that will more easily distinguish this device in the future.",
                CurrentName = Device.Data.Name
            };
            string name = await _ChangeName(cnc);
            // A null or empty name is treated as no change and makes no server call.
            if (string.IsNullOrEmpty(name))
            {
                return; 
            }
            try
            {
                // Uses UpdateDeviceAsync, with the name in the third slot.
                await _dataFactory.UpdateDeviceAsync(Device.Data.Id, null, name, null, null, null);
                // A new wrapper is built so that assigning it goes through the Device setter. It
                // shares the same Data object, so setting Name below also renames the data the old
                // wrapper points to.
                var newDevice = new DeviceWithGroup {
                    Group = Device.Group,
                    Data = Device.Data,
                    ChangeGroup = Device.ChangeGroup
                };
                newDevice.Data.Name = name;
                _updateDevice(newDevice);
            }
            catch (Exception e)
            {
                // _errCount starts at 0. The first failure (0 < 1) shows the retry message; the
                // second and later failures show the connectivity message.
                if (_errCount < 1)
                {
                    _userDialogs.Alert("Something went wrong. Name was not updated. Try again.");
                }
                else
                {
                    _userDialogs.Alert("There was a problem communicating with our servers, make sure you have internet access.");
                }

                _errCount += 1;
            }
        }


        public Command OnPauseDeviceClicked
        {
            get
            {
                return new Command(async () => {

                    if (CommunicatingWithServer)
                        return;
                    try {
                        CommunicatingWithServer = true;
                        // False in the enabled slot pauses the device. The local Enabled flag
                        // changes only after the server accepts it.
                        await _dataFactory.UpdateDevice(Device.Data.Id, null, null, false, null, null);
                        Device.Data.Enabled = false;
                        RaisePropertyChanged(nameof(Device));
                        RaisePropertyChanged(nameof(IsDevicePaused));
                    }
                    catch (Exception e)
                    {
                        // An inner exception whose message contains the network-unreachable text
                        // opens the no-internet modal. The null-conditional chain sends a missing
                        // inner exception or message to the generic alert instead.
                        if (e.InnerException?.Message?.Contains("Network is unreachable") == true)
                        {
                            await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true, true);
                        }
                        else
                        {
                            _userDialogs.Alert("Device cannot be paused at this time.");
                        }


                    }
                    finally
                    {
                        CommunicatingWithServer = false;
                    }
                });
            }
        }


        public Command OnLimitsTapped
        {
            get
            {
                return new Command(() =>
                {
                    try
               {

                            // Device.Group.Id goes into the query string. If Group is null, this
                            // throws, the catch below takes it and the tap has no visible effect.
                            var redirectUrl = LocalSettings.PortalURL + "/user/limits?hn=true" + "&groupId="+Device.Group.Id;
                            // The browser page is given the portal auth page as its source, the
                            // auto-auth script and this limits URL. It is pushed modally with
                            // animation and not awaited.
                            CoreMethods.PushPageModel<BrowserPageModel>(new WebSettings
                    {
                        Source = LocalSettings.PortalURL + "/auth",
                        InjectionJS = Tools.CreateAutoAuth(),
                        RedirectUrl = redirectUrl
                    }, false, true);
                }
                catch(Exception ex)
                {
                        }
            });
            }
        }


        public Command OnUnPauseDeviceClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (CommunicatingWithServer)
                        return;
                    try
                    {
                        CommunicatingWithServer = true;
                        // True in the enabled slot resumes the device. Unlike pause, every failure
                        // here gets the same alert.
                        await _dataFactory.UpdateDevice(Device.Data.Id, null, null, true, null, null);
                        Device.Data.Enabled = true;
                        RaisePropertyChanged(nameof(Device));
                        RaisePropertyChanged(nameof(IsDevicePaused));
                    }
                    catch (Exception e)
                    {
                        _userDialogs.Alert("Device cannot be un-paused at this time.");
                    }
                    finally
                    {
                        CommunicatingWithServer = false;
                    }
                });
            }
        }
        

        public Command OnUnHideDeviceClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (CommunicatingWithServer)
                        return;
                    try
                    {
                        CommunicatingWithServer = true;
                        // True in the shown slot, the reverse of the hide command.
                        await _dataFactory.UpdateDevice(Device.Data.Id, null, null, null, true, null);
                        Device.Data.Show = true;
                        RaisePropertyChanged(nameof(Device));
                        RaisePropertyChanged(nameof(IsDeviceHidden));
                    }
                    catch (Exception e)
                    {
                        _userDialogs.Alert("Device hidden status could not be updated.");
                    }
                    finally
                    {
                        CommunicatingWithServer = false;
                    }
                });
            }
        }

        private void _updateDevice(DeviceWithGroup device)
        {
            // Assigns through the setter and then raises Device again, so bindings refresh even
            // when the setter's Equals check skips its own notification.
            Device = device;
            RaisePropertyChanged(nameof(Device));
        }


        /// <summary>
        /// Sends do-not-track as the inverse of the tracking value; for example, value true sends
        /// false. On failure, or when another update is busy, _deviceTracksHistory keeps its old
        /// value. Because the setter has already raised DeviceTracksHistory, a bound switch reads
        /// back the old state.
        /// </summary>
        private async Task _SetDoNotTrack(bool value)
        {
            if (CommunicatingWithServer)
            {
                return;
            }
            try {
                CommunicatingWithServer = true;                         
                await _dataFactory.UpdateDeviceAsync(Device.Data.Id, null, null, null, null, !value);
                _deviceTracksHistory = value;
                Device.Data.DoNotTrack = !value;
                RaisePropertyChanged(nameof(DeviceTracksHistory));
            } catch (Exception ex) {
                _userDialogs.Alert("Device history tracking status could not be updated.");
            } finally {
                CommunicatingWithServer = false;
            }
        }


        /// <summary>
        /// Loads the groups for the id and caches them in the session under "Groups". Only
        /// ApiException is caught. An unreachable network opens the no-internet modal and returns
        /// an empty collection. Any other API error shows an alert and returns the empty collection
        /// created at the start.
        /// </summary>
        private async Task<Collection<CommonGroupResponse>> _refreshGroupInfo(string id)
        {
            var groups = new Collection<CommonGroupResponse>();
            try
            {
                groups = await _dataFactory.GetGroups(id);
                _session.SetCache("Groups", groups);
            }
            catch (ApiException e1)
            {
                // network unreachable catch
                if (e1.InnerException?.Message?.Contains("Network is unreachable") == true)
                {
                    await CoreMethods.PushPageModel<NoInternetModalPageModel>(null, true, true);
                    return new Collection<CommonGroupResponse>();
                }
                await CoreMethods.DisplayAlert("Groups were not loaded.", "", "OK");
            }
            return groups;
        }
    }
}
