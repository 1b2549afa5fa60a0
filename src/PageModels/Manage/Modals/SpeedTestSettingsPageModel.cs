/*
 * Backs a modal page for speed-test settings and a bandwidth-monitoring toggle, exposing bindable
 * properties that raise change notifications. The constructor fills defaults. Init then reads the
 * stored monitoring flag from the session, loads the user and account, derives the
 * HardwareIsCapable and ShowIntervals flags from entitlements and router capabilities, converts
 * stored expectations to whole megabits and snapshots what it loaded. Setting
 * AllowBandwidthMonitoring pushes the change to the router and rolls it back if that call throws.
 * When the view disappears after Init has finished, only values that differ from the snapshot are
 * sent, and the settings are then fetched again and cached.
 */
using FreshMvvm;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using IO.Swagger.Api;
using IO.Swagger.Model;
using BrivoNex.Helpers;
using BrivoNex.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using AccountsPerftestSettings = IO.Swagger.Model.AccountsPerftestSettings;

namespace BrivoNex.PageModels.Manage.Modals
{
    public class SpeedTestSettingsPageModel : FreshBasePageModel
    {
        List<string> _intervalType;
        int _downloadSpeed;
        int _uploadSpeed;
        int _usagePercentageThreshold;
        bool _showPage;
        bool _showIntervals;
        IDataFactory dataFactory;
        ISessionService session;
        IUserDialogs userDialogs;

        CommonUserReturn userInfo;
        AccountsListResponse accountInfo;

        /// <summary>
        /// Snapshot of the values as Init loaded them. ViewIsDisappearing compares against these to
        /// decide which fields to send, so they must be set after loading and before any user edit.
        /// </summary>
        int initDownloadSpeed;
        int initUploadSpeed;
        string initSelectedInterval;
        int initUsagePercentage;
        bool _hardwareIsCapable;
        /// <summary>
        /// Backing field for AllowBandwidthMonitoring. Only Init and _onBandwidthMonitoringChanged
        /// write it, and both raise the notification by hand because they bypass the setter.
        /// </summary>
        bool _isBandwidthMonitoringEnabled;
        string _bandwidthMonitoringStatusText;
        string selectedInterval;

        public List<string> IntervalType
        {
            get => _intervalType;
            set
            {
                if (Equals(_intervalType, value)) return;
                _intervalType = value;
                RaisePropertyChanged(nameof(IntervalType));
            }
        }
        public int DownloadSpeed
        {
            get => _downloadSpeed;
            set
            {
                if (_downloadSpeed == value) return;
                _downloadSpeed = value;
                RaisePropertyChanged(nameof(DownloadSpeed));
            }
        }
        public int UploadSpeed
        {
            get => _uploadSpeed;
            set
            {
                if (_uploadSpeed == value) return;
                _uploadSpeed = value;
                RaisePropertyChanged(nameof(UploadSpeed));
            }
        }
        public int UsagePercentageThreshold
        {
            get => _usagePercentageThreshold;
            set
            {
                if (_usagePercentageThreshold == value) return;
                _usagePercentageThreshold = value;
                RaisePropertyChanged(nameof(UsagePercentageThreshold));
            }
        }
        public bool ShowPage
        {
            get => _showPage;
            set
            {
                if (_showPage == value) return;
                _showPage = value;
                RaisePropertyChanged(nameof(ShowPage));
            }
        }
        public bool ShowIntervals
        {
            get => _showIntervals;
            set
            {
                if (_showIntervals == value) return;
                _showIntervals = value;
                RaisePropertyChanged(nameof(ShowDelaySpeedTest));
                RaisePropertyChanged(nameof(ShowIntervals));
            }
        }
        /// <summary>
        /// Because of the short-circuit, SelectedInterval is read only when ShowIntervals is true.
        /// Both the ShowIntervals and SelectedInterval setters raise this name, because neither
        /// input notifies for it on its own.
        /// </summary>
        public bool ShowDelaySpeedTest => ShowIntervals && !SelectedInterval.Equals("Never");

        /// <summary>
        /// Private wrappers like this one raise notifications under their own names, just as the
        /// public properties do. Every assignment inside the class goes through the wrapper rather
        /// than the field.
        /// </summary>
        IDataFactory _dataFactory
        {
            get => dataFactory;
            set
            {
                if (Equals(dataFactory, value)) return;
                dataFactory = value;
                RaisePropertyChanged(nameof(_dataFactory));
            }
        }

        ISessionService _session
        {
            get => session;
            set
            {
                if (Equals(session, value)) return;
                session = value;
                RaisePropertyChanged(nameof(_session));
            }
        }

        IUserDialogs _userDialogs
        {
            get => userDialogs;
            set
            {
                if (Equals(userDialogs, value)) return;
                userDialogs = value;
                RaisePropertyChanged(nameof(_userDialogs));
            }
        }

        CommonUserReturn _userInfo
        {
            get => userInfo;
            set
            {
                if (Equals(userInfo, value)) return;
                userInfo = value;
                RaisePropertyChanged(nameof(_userInfo));
            }
        }
        AccountsListResponse _accountInfo
        {
            get => accountInfo;
            set
            {
                if (Equals(accountInfo, value)) return;
                accountInfo = value;
                RaisePropertyChanged(nameof(_accountInfo));
            }
        }
        int _initDownloadSpeed
        {
            get => initDownloadSpeed;
            set
            {
                if (initDownloadSpeed == value) return;
                initDownloadSpeed = value;
                RaisePropertyChanged(nameof(_initDownloadSpeed));
            }
        }
        int _initUploadSpeed
        {
            get => initUploadSpeed;
            set
            {
                if (initUploadSpeed == value) return;
                initUploadSpeed = value;
                RaisePropertyChanged(nameof(_initUploadSpeed));
            }
        }
        string _initSelectedInterval
        {
            get => initSelectedInterval;
            set
            {
                if (string.Equals(initSelectedInterval, value, StringComparison.Ordinal)) return;
                initSelectedInterval = value;
                RaisePropertyChanged(nameof(_initSelectedInterval));
            }
        }
        int _initUsagePercentage
        {
            get => initUsagePercentage;
            set
            {
                if (initUsagePercentage == value) return;
                initUsagePercentage = value;
                RaisePropertyChanged(nameof(_initUsagePercentage));
            }
        }
        public bool HardwareIsCapable
        {
            get => _hardwareIsCapable;
            set
            {
                if (_hardwareIsCapable == value) return;
                _hardwareIsCapable = value;
                RaisePropertyChanged(nameof(HardwareIsCapable));
            }
        }
        public string BandwidthMonitoringStatusText
        {
            get => _bandwidthMonitoringStatusText;
            set
            {
                if (string.Equals(_bandwidthMonitoringStatusText, value, StringComparison.Ordinal)) return;
                _bandwidthMonitoringStatusText = value;
                RaisePropertyChanged(nameof(BandwidthMonitoringStatusText));
            }
        }
        /// <summary>
        /// The setter never writes the field itself. The handler runs synchronously up to its first
        /// await: when the hardware is capable, it flips the field before returning. Otherwise the
        /// field is left as it was, and the notification below makes the binding read the old value
        /// back, which undoes the toggle.
        /// </summary>
        public bool AllowBandwidthMonitoring
        {
            get => _isBandwidthMonitoringEnabled;
            set
            {
                if (_isBandwidthMonitoringEnabled == value) return;
                _onBandwidthMonitoringChanged(value);
                RaisePropertyChanged(nameof(AllowBandwidthMonitoring));
            }
        }
        public string SelectedInterval
        {
            get => _selectedInterval;
            set
            {
                // The comparison reads through the getter, and the write goes through the private
                // wrapper. Listeners therefore get SelectedInterval and ShowDelaySpeedTest
                // notifications from both setters on each real change.
                if (string.Equals(SelectedInterval, value, StringComparison.Ordinal)) return;
                _selectedInterval = value;
                RaisePropertyChanged(nameof(ShowDelaySpeedTest));
                RaisePropertyChanged(nameof(SelectedInterval));
            }
        }
        string _selectedInterval
        {
            get => selectedInterval;
            set
            {
                if (string.Equals(selectedInterval, value, StringComparison.Ordinal)) return;
                selectedInterval = value;
                RaisePropertyChanged(nameof(SelectedInterval));
                RaisePropertyChanged(nameof(ShowDelaySpeedTest));
                RaisePropertyChanged(nameof(_selectedInterval));
            }
        }

        public SpeedTestSettingsPageModel(IDataFactory dataFactory, ISessionService session, IUserDialogs userDialogs)
        {
            ShowPage = false;
            IntervalType = new List<string>(new[]
            {
                "Never",
                "4xDaily",
                "Daily",
                "Weekly",
                "Monthly"
            });
            ShowIntervals = false;
            // This default and the speeds of 1 below stay in place whenever Init finds no stored
            // value for them. The snapshot then records them as the initial values.
            SelectedInterval = "Monthly";
            UploadSpeed = 1;
            DownloadSpeed = 1;
            HardwareIsCapable = false;
            _dataFactory = dataFactory;
            _session = session;
            _userDialogs = userDialogs;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            // bool.TryParse leaves the flag false when the key is missing or unparsable. It
            // accepts the "True"/"False" strings that _onBandwidthMonitoringChanged stores.
            bool.TryParse(_session.GetValueByKey("BandwidthMonitoringStatus"), out _isBandwidthMonitoringEnabled);
            BandwidthMonitoringStatusText = _isBandwidthMonitoringEnabled ? "enabled" : "disabled";
            // The field was written directly, so both bound properties are notified here by hand.
            RaisePropertyChanged("BandwidthMonitoringStatusText");
            RaisePropertyChanged("AllowBandwidthMonitoring");
            try
            {
                _userInfo = await _session.GetCachedAsync<CommonUserReturn>("User", _dataFactory.GetAuthenticatedUser(CredType.USER), null, false);
            }
            catch (Exception)
            {
                // Returning here leaves ShowPage false, so ViewIsDisappearing will not try to
                // save.
                await CoreMethods.DisplayAlert("Error: User Load Failed. If you continue to see this message, you may need to logout and try again in a few seconds.", "Error", "OK");
                return;
            }
            try
            {
                _accountInfo = await _session.GetAccountAsync(_userInfo.AccountId);
            }
            catch (Exception)
            {
                await CoreMethods.DisplayAlert("Failed to get information about your network account.", "Error 3579", "OK");
                return;
            }
            // Both flags need the entitlement and the router capability together. Otherwise
            // HardwareIsCapable stays false and ShowIntervals keeps its constructor value of
            // false.
            HardwareIsCapable = false;
            if (await Entitlements.AllowBandwidthSummaryAsync() && _accountInfo.Router.Capabilities.Contains("bandwidth"))
            {
                HardwareIsCapable = true;
            }
            if (await Entitlements.AllowScheduledSpeedTest() && _accountInfo.Router.Capabilities.Contains("perftest"))
            {
                ShowIntervals = true;
            }
            // Expectations is dereferenced without a null check. Settings without a download
            // schedule show as "Never".
            var data = await PerfTestData.GetPerfTestSettings(_userInfo.AccountId);
            if (data.Expectations.Upload != null)
            {
                // Ceiling rounds any fraction up to a whole megabit; for example, a converted 9.2
                // becomes 10.
                UploadSpeed = (int) Math.Ceiling(Tools.BytesToMegaBits((double) data.Expectations.Upload));
            }
            if (data.Expectations.Download != null)
            {
                DownloadSpeed =
                    (int) Math.Ceiling(Tools.BytesToMegaBits((double) data.Expectations.Download));
            }
            // A missing Scheduling or Download section yields a null interval, which
            // IntervalToString turns into "Never".
            SelectedInterval = IntervalToString(data.Scheduling?.Download?.Interval);
            _initDownloadSpeed = DownloadSpeed;
            _initUploadSpeed = UploadSpeed;
            _initSelectedInterval = SelectedInterval;
            // The ratio divides by the raw download expectation, not by the rounded DownloadSpeed,
            // so the guard checks that expectation: a null or zero one leaves the threshold at 0.
            if (data.Scheduling?.Download?.DelayLoadDown != null && data.Expectations.Download > 0)
            {
                var usagePercentage = (double) data.Scheduling.Download.DelayLoadDown / (double) data.Expectations.Download;
                // Example: DelayLoadDown 25,000,000 over Download 100,000,000 gives 0.25, then 25.
                // Math.Round uses banker's rounding, so a ratio of 0.125 gives 12 rather than 13.
                _initUsagePercentage = (int) Math.Round(usagePercentage * 100);
            }
            else
            {
                _initUsagePercentage = 0;
            }
            // The threshold is set equal to its snapshot, so it counts as changed only after the
            // user edits it.
            UsagePercentageThreshold = _initUsagePercentage;
            // ShowPage becomes true only here, at the end of a successful Init, and this is what
            // ViewIsDisappearing checks before saving.
            ShowPage = true;
        }

        /// <summary>
        /// Maps a picker label to the API enum. "Never" maps to null, meaning no schedule, and any
        /// unknown label falls back to Monthly.
        /// </summary>
        public AccountsPerftestSettingsInterval? GetInterval(string interval)
        {
            switch (interval)
            {
                case "Monthly": return AccountsPerftestSettingsInterval.Monthly;
                case "Never": return null;
                case "4xDaily": return AccountsPerftestSettingsInterval._4xDaily;
                case "Daily": return AccountsPerftestSettingsInterval.Daily;
                case "Weekly": return AccountsPerftestSettingsInterval.Weekly;
                default: return AccountsPerftestSettingsInterval.Monthly;
            }
        }
        
        /// <summary>
        /// Inverse of GetInterval. The five labels round-trip unchanged, and any enum value not
        /// listed here becomes "Monthly".
        /// </summary>
        public string IntervalToString(AccountsPerftestSettingsInterval? interval)
        {
            if (interval == null) return "Never";
            if (interval == AccountsPerftestSettingsInterval._4xDaily) return "4xDaily";
            if (interval == AccountsPerftestSettingsInterval.Daily) return "Daily";
            if (interval == AccountsPerftestSettingsInterval.Weekly) return "Weekly";
            if (interval == AccountsPerftestSettingsInterval.Monthly) return "Monthly";
            return "Monthly";
        }

        /// <summary>
        /// async void, so the setter cannot await it. Exceptions from the router call are caught
        /// here and never reach the caller.
        /// </summary>
        async void _onBandwidthMonitoringChanged(bool value)
        {
            // Without capable hardware, the field is left unchanged and the router is not
            // contacted.
            if (!HardwareIsCapable)
            {
                await _userDialogs.AlertAsync("This feature may be coming soon. In some cases you may require new hardware to use this feature.",
                    "New Hardware Required");
                return;
            }
            // The local state is updated before the router call, so the UI reflects the toggle
            // immediately. If the call throws, the toggle is undone and the session key and cache
            // below are left unchanged.
            _isBandwidthMonitoringEnabled = value;
            RaisePropertyChanged("AllowBandwidthMonitoring");
            BandwidthMonitoringStatusText = value ? "enabled" : "disabled";
            try
            {
                await _dataFactory.UpdateRouterSetting("features", "enableBandwidthMonitoring", value);
            }
            catch (Exception)
            {
                // The rollback restores both the field and the status text to the state before the
                // toggle.
                _isBandwidthMonitoringEnabled = !value;
                RaisePropertyChanged("AllowBandwidthMonitoring");
                BandwidthMonitoringStatusText = value ? "disabled" : "enabled";
                await _userDialogs.AlertAsync("Bandwidth monitoring could not be changed. Please try again.", "Error");
                return;
            }
            // Only after the router accepts the change is the new flag stored for the next Init.
            // The cached router settings are then dropped, so the next read fetches the updated
            // values.
            _session.SetStringValueByKey("BandwidthMonitoringStatus", value.ToString());
            _session.RemoveFromCache("RouterSettings");
        }

        /// <summary>
        /// Saves on close. Only the fields that changed are sent, and the rest go as null. Nothing
        /// is saved when Init stopped before showing the page.
        /// </summary>
        protected override async void ViewIsDisappearing(object sender, EventArgs e)
        {
            // The base handler runs first; the save below is awaited only inside this async void
            // method.
            base.ViewIsDisappearing(sender, e);
            if (!ShowPage)
            {
                return;
            }
            // This is computed from the current label whatever has changed. "Never" gives null.
            var totalInterval = GetInterval(SelectedInterval);
            int? usageDown = null, usageUp = null, expectedDown = null, expectedUp = null;
            AccountsPerftestSettingsInterval? interval = null;
            if (_initDownloadSpeed != DownloadSpeed)
            {
                // Speeds go back to bytes and are rounded up, mirroring the Ceiling applied when
                // Init converted the stored values to megabits.
                expectedDown = (int) Math.Ceiling(Tools.MegaBitsToBytes(DownloadSpeed));
            }
            if (_initUploadSpeed != UploadSpeed)
            {
                expectedUp = (int) Math.Ceiling(Tools.MegaBitsToBytes(UploadSpeed));
            }
            // Init has reached the snapshot here (ShowPage), so _initSelectedInterval is set.
            if (!_initSelectedInterval.Equals(SelectedInterval))
            {
                interval = totalInterval;
            }
            // A threshold change also sends the current schedule. If that schedule is "Never",
            // interval stays null, so a change to the threshold alone does not meet the condition
            // for sending.
            if (_initUsagePercentage != UsagePercentageThreshold)
            {
                if (UsagePercentageThreshold <= 100 && UsagePercentageThreshold >= 0)
                {
                    interval = totalInterval;
                    // The threshold applies to the current speeds, not the initial ones. For
                    // example, 25 with DownloadSpeed 100 converts 25 megabits to bytes, and the
                    // cast to int truncates any fraction.
                    usageDown = (int) Tools.MegaBitsToBytes((UsagePercentageThreshold / 100.00) * DownloadSpeed);
                    usageUp = (int) Tools.MegaBitsToBytes((UsagePercentageThreshold / 100.00) * UploadSpeed);
                }
                else
                {
                    interval = totalInterval;
                    // A value outside 0 to 100 is written back as 0, which updates the bound
                    // control, and zero usage limits are sent.
                    UsagePercentageThreshold = 0;
                    usageDown = 0;
                    usageUp = 0;

                }

            }

            try
            {
                // The usage values are never the only trigger: the settings are sent only when a
                // speed or the interval is non-null.
                if (expectedDown != null || expectedUp != null || interval != null)
                {
                    await _dataFactory.SetPerftestSettings(_userInfo.AccountId, expectedDown,
                        expectedUp, interval, usageUp, usageDown, CredType.USER);
                }
                //Prime cache
                var pst = await _dataFactory.GetPerftestSettingsAsync(_userInfo.AccountId, CredType.USER);
                // The fresh fetch runs even when nothing was sent, so the cached copy reflects the
                // server after every close of a loaded page.
                _session.SetCache("PerftestSettings", pst, 31536000);
            }
            catch (Exception)
            {
                // A failure in either the save or the refetch shows this same alert, and the cache
                // is left as it was.
                await _userDialogs.AlertAsync("Your network settings could not be updated. Please try again.", "Error");
            }
        }
    }

    /// <summary>
    /// A plain holder for nullable expected speeds and an interval label. Nothing in this class
    /// converts or validates these values.
    /// </summary>
    public class SpeedTestSettingsData
    {
        public double? ExpectedDownload { get; set; }
        public double? ExpectedUpload { get; set; }
        public string Interval { get; set; }
    }


}
