/*
 * Keeps string settings in the app's private Android shared-preferences file "NextGen", opening it
 * when an instance is created and closing it on Dispose. Every write opens an editor and commits
 * synchronously before returning. The constructor first copies values from the legacy settings
 * store into this file, once per process, and then clears the legacy store.
 */
using Android.Content;

using BrivoNex.Droid;
using BrivoNex.Droid.Services;
using System;

namespace BrivoNex.Services
{
    public class JustSettings : IJustSettings, IDisposable
    {
        // Private variables
        private bool disposedValue;
        private ISharedPreferences prefs = GetSharedPreferences();

        // Constructors
        public JustSettings()
        {
            PerformLegacyMigrationIfNeeded();
        }

        // Public funcs
        public void ClearAll()
        {
            using (var editor = prefs.Edit())
            {
                editor.Clear();
                editor.Commit();
            }
        }

        public string GetValueByKey(string key)
        {
            // A missing key yields the empty string, not null.
            return prefs.GetString(key, "");
        }

        public void Remove(string key)
        {
            using (var editor = prefs.Edit())
            {
                editor.Remove(key);
                editor.Commit();
            }
        }

        /// <summary>
        /// Has no body, so the calls SessionService makes after each write do nothing further here.
        /// </summary>
        public void SaveSession()
        {
        }

        public void SetStringValueByKey(string key, string value)
        {
            using (var editor = prefs.Edit())
            {
                editor.PutString(key, value);
                editor.Commit();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // After disposal prefs is null, so this instance must not be used for reads or
                // writes again.
                if (disposing && prefs != null)
                {
                    prefs.Dispose();
                    prefs = null;
                }
                disposedValue = true;
            }
        }

        // Private functions
        private static ISharedPreferences GetSharedPreferences()
        {
            return DroidApp.GetInstance().GetSharedPreferences("NextGen", FileCreationMode.Private);
        }

        private static ILegacySettings GetLegacySettingsHelper()
        {
            return new LegacySettings_Android();
        }

        /// <summary>
        /// Static, so the flag is shared by all instances and resets only when the process
        /// restarts.
        /// </summary>
        private static bool legacyCheckDone = false;

        private void PerformLegacyMigrationIfNeeded()
        {
            if (legacyCheckDone)
            {
                return;
            }
            // Set before any legacy read, so later instances skip migration even if this one
            // throws part way.
            legacyCheckDone = true;

            using (ILegacySettings legacy = GetLegacySettingsHelper())
            {
                string deviceAPI = legacy.GetDeviceAPIKey();
                if (!string.IsNullOrEmpty(deviceAPI))
                {
                    this.SetStringValueByKey("DeviceAPIKey", deviceAPI);
                }
                bool TPStatusHandled = false;
                bool? vpnState = legacy.GetVPNState();
                // Only a true VPN state is copied, stored as the string "True" from bool.ToString;
                // a false or null state leaves the key untouched.
                if (vpnState != null && vpnState == true)
                {
                    this.SetStringValueByKey("VPNStatus", vpnState.ToString());
                }
                bool? tamperProtectionState = legacy.GetTamperProtectionState();
                if (tamperProtectionState != null && tamperProtectionState == true)
                {
                    this.SetStringValueByKey("TamperProtectionStatus", tamperProtectionState.ToString());
                    TPStatusHandled = true;
                }
                string pin = legacy.GetPIN();
                // If tamper protection was copied as on but no PIN exists, the status is rewritten
                // to "False", so protection is not left enabled without a PIN.
                if (!string.IsNullOrEmpty(pin))
                {
                    this.SetStringValueByKey("UserManagementPIN", pin);
                }
                else
                {
                    if (TPStatusHandled)
                    {
                        this.SetStringValueByKey("TamperProtectionStatus", false.ToString());
                    }
                }
                string mac = legacy.GetMAC();
                if (!string.IsNullOrEmpty(mac))
                {
                    this.SetStringValueByKey("DeviceMAC", mac);
                }
                // Runs after all copies and inside the using block, so the legacy store is emptied
                // before its helper is disposed.
                legacy.ClearAll();
            }
        }
    }
}
