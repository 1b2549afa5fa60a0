using System;
using Android.Content;
using BrivoNex.Services;

namespace BrivoNex.Droid.Services
{

    /// <summary>
    /// Reads the settings the old enforcer app stored on this device, so they can be carried over;
    /// values are read only, apart from ClearAll.
    /// </summary>
    public class LegacySettings_Android : ILegacySettings
    {

        private ISharedPreferences prefs;
        private bool disposedValue;

        /// <summary>
        /// This file name and the keys below must match the old app exactly, or every getter falls
        /// back to its default.
        /// </summary>
        private string _PREF_SETTINGS_NAME = "com.brivonex.androidenforcer";
        private string _PREF_TAMPER_PIN = "tamperPin";
        private string _PREF_PREVENT_DISABLE = "preventDisable";
        private string _PREF_SHOULD_RUN_VPN = "shouldRunVPN";
        private string _PREF_API_KEY = "apiKey";
        /// <summary>
        /// Contructor for settings dal
        /// </summary>
        public LegacySettings_Android()
        {

            var context = DroidApp.GetInstance();
            // Opened once per instance and kept until Dispose, so DroidApp must already be
            // initialized before construction.
            prefs = context.GetSharedPreferences(_PREF_SETTINGS_NAME, FileCreationMode.Private);
        }

        public string GetDeviceAPIKey()
        {
            // Null when the old app never stored a key; callers must treat null as no legacy
            // device credentials.
            return prefs.GetString(_PREF_API_KEY, null);
        }

        public string GetMAC()
        {
            // returns null, legacy gets MAC from different pref location
            return null;
        }

        /// <summary>Returns the tamper protection pin </summary>
        public string GetPIN()
        {
            return prefs.GetString(_PREF_TAMPER_PIN, null);
        }

        /// <summary>Returns the tamper protection pref </summary>
        public bool? GetTamperProtectionState()
        {
            // Never returns null despite the nullable type: a missing pref reads as false.
            return prefs.GetBoolean(_PREF_PREVENT_DISABLE, false);
        }

        public bool? GetVPNState()
        {
            // A missing pref reads as false, so absence and an explicit off look the same.
            return prefs.GetBoolean(_PREF_SHOULD_RUN_VPN, false);
        }

        public void ClearAll()
        {
            // Wipes every key in the old app's file, not only those listed here; Commit writes
            // synchronously before returning.
            using (var edit = prefs.Edit())
            {
                edit.Clear();
                edit.Commit();
            }
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // Guard makes repeated Dispose calls harmless; any getter after Dispose uses a
            // disposed prefs object.
            if (!disposedValue)
            {
                if (disposing)
                {
                    prefs.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
