/*
 * String keys naming messages passed between parts of the app. A message reaches only the handlers
 * registered under the identical string, so a sender and its subscribers must use the same
 * constant. Changing a value here changes which handlers receive that message.
 */
namespace BrivoNex.Helpers
{
    public class MessageKeys
    {
        public const string ReloadGroupsGrid = "ReloadGroupsGrid";
        public const string UpdateDownloadStripLine = "UpdateDownloadStripLine";
        public const string UpdateUploadStripLine = "UpdateUploadStripLine";
        public const string NavigationTriggered = "NavigationTriggered";
        public const string BackToIngress = "BackToIngress";
        public const string BandwidthIntervalUpdated = "BandwidthIntervalUpdated";
        public const string HistoryLoaded = "HistoryLoaded";
        public const string ReloadImage = "ReloadImage";
        public const string ReloadAvatar = "ReloadAvatar";
        public const string FiltersAfterTimespanChanged = "FiltersAfterTimespanChanged";
        public const string FiltersBeforeTimespanChanged = "FiltersBeforeTimespanChanged";
        public const string FocusFirstPINEntry = "FocusFirstPINEntry";
        public const string FocusSecondPINEntry = "FocusSecondPINEntry";
        public const string OpenBrowserAndAuthenticate = "OpenBrowserAndAuthenticate";
        public const string RenameGroup = "RenameGroup";
        public const string BandwidthDetailsToggledUpDown = "BandwidthDetailsToggledUpDown";
        public const string BandwidthDownUpChanged = "BandwidthDownUpChanged";
        public const string OpenBandwidthPageClicked = "OpenBandwidthPageClicked";
        public const string RefreshBandwidthSummary = "RefreshBandwidthSummary";
        public const string UpdateSpeedTestGraphValues = "UpdateSpeedTestGraphValues";
        public const string ChangeWebViewLoadingStatus = "ChangeWebViewLoadingStatus";
        public const string DevicesFilterChanged = "DevicesFilterChanged";
        public const string SetAllDevicesFilter = "SetAllDevicesFilter";
        public const string StartTheBandwidthChart = "StartTheBandwidthChart";
        public const string VersionUpdated = "VersionUpdated";
        public const string BuildUpdated = "BuildUpdated";
        public const string SetSpeedTestProgress = "SetSpeedTestProgress";
        public const string AppInfoInitialized = "AppInfoInitialized";

        /// <summary>
        /// PairHardwarePageModel subscribes to this key and expects a string payload, the found
        /// pairing code. The constant's name differs from its string value, and only the value is
        /// matched.
        /// </summary>
        public const string PC_Found = "PairingCodeFound";
        /// <summary>
        /// Sent without a payload. PairHardwarePageModel then shows its error state and hides the
        /// spinner.
        /// </summary>
        public const string PC_Error = "ErrorRetrievingPairingCode";
    }
}
