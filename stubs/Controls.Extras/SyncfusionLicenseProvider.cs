// Stands in for Syncfusion's licence registration: RegisterLicense keeps the key the app gives
// (RegisteredLicense reads it back). No key is made here and no control checks one.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static volatile string _registeredLicense;

        /// <summary>
        /// The key last registered, null before any.
        /// </summary>
        public static string RegisteredLicense
        {
            get { return _registeredLicense; }
        }

        public static void RegisterLicense(string licenseKey)
        {
            _registeredLicense = licenseKey;
        }
    }
}
