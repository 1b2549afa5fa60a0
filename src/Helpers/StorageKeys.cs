namespace BrivoNex.Helpers
{
    /// <summary>
    /// Storage key names; every constant must stay unchanged or values saved under the old name are
    /// no longer found.
    /// </summary>
    public class StorageKeys
    {
        public const string DeviceAPIKey = "DeviceAPIKey";
        public const string DeviceMAC = "DeviceMAC";
        public const string LegacySettingsAlreadyLoaded = "LegacySettingsAlreadyLoaded";
        public const string UserAPIKey = "UserAPIKey";
        public const string UserAPIKeyExpiration = "UserAPIKeyExpiration";
        public const string AppMode = "UserChosenAppMode";
        public const string UserManagementPIN = "UserManagementPIN";
        public const string TamperProtectionStatus = "TamperProtectionStatus";
        public const string VPNStatus = "VPNStatus";
        /// <summary>
        /// The key is "User", not the constant's name.
        /// </summary>
        public const string UserInfo = "User";
        public const string PerftestSettings = "PerftestSettings";
        public const string RouterSettings = "RouterSettings";
        public const string BandwidthMonitoringStatus = "BandwidthMonitoringStatus";
        public const string AppLockingDisabled = "AppLockingDisabled";
        public const string SpeedTestData = "SpeedTestData";
        /// <summary>
        /// The session flags ("True") of the More tab's Bandwidth and Speed Test entries. The speed
        /// test flag keeps the name "SpeedTestData", under which it has always been stored.
        /// </summary>
        public const string AllowBandwidthPage = "AllowBandwidthPage";
        public const string AllowSpeedTestPage = "SpeedTestData";
    }
}
