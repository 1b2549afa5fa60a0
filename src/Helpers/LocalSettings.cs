/*
 * Exposes named configuration values read from a shared static dictionary, each property returning
 * its stored string or a built-in default. Every getter goes through _getProperty, so a missing
 * key, a null and an empty value all give the default. The numeric properties parse that string on
 * each read. The reset flags stay strings such as "true" or "false" for callers to compare.
 */
using System.Collections.Generic;
using System;

namespace BrivoNex.Helpers
{
    public class LocalSettings
    {
        /// <summary>
        /// Retrieve the Login Email for testing different usersif injected during a PR test environment instance 
        /// </summary>
        public static string LoginEmail 
        {
            get
            {
                return _getProperty("LoginEmail", "");
            }
        }

        /// <summary>
        /// Retrieve the Login Password for testing if injected during a PR test environment instance 
        /// </summary>
        public static string LoginPassword
        {
            get
            {
                return _getProperty("LoginPassword", "");
            }
        }

        public static string LoginMAC
        {
            get
            {
                return _getProperty("LoginMAC", "");
            }
        }

        public static string OverrideAPIBaseURL
        {
            get
            {
                return _getProperty("OverrideAPIBaseURL", "https://api.familynet.example");
            }
        }

        public static string StaticURL
        {
            get
            {
                return _getProperty("StaticURL", "https://static.familynet.example");
            }
        }


        public static string ResetModeUponLogout
        {
            get
            {
                return _getProperty("ResetModeUponLogout", "true");
            }
        }

        public static string ResetDeviceAPIKeyUponLogout {
            get
            {
                return _getProperty("ResetDeviceAPIKeyUponLogout", "false");
            }
        }

        public static string ResetLegacyStorageFlagUponLogout
        {
            get
            {
                return _getProperty("ResetLegacyStorageFlagUponLogout", "false");
            }
        }


        public static int SecondsBeforeAppLocks
        {
            get
            {
                // The parse runs outside _getProperty's catch, so a stored value that is not an
                // integer throws from this getter instead of falling back to 30.
                return int.Parse(_getProperty("SecondsBeforeAppLocks", "30"));
            }
        }

        public static string ResetUserManagementPINUponLogout
        {
            get
            {
                return _getProperty("ResetUserManagementPINUponLogout", "false");
            }
        }

        public static string UserManagementPIN
        {
            get
            {
                // An empty default means no PIN is configured; AuthHelper.Route only copies this
                // into the session when it is non-empty.
                return _getProperty("UserManagementPIN", "");
            }
        }

        public static int VisitsPerPage
        {
            get
            {
                return int.Parse(_getProperty("VisitsPerPage", "20"));
            }
        }

        public static double ImageCachingDuration
        {
            get
            {
                return Double.Parse(_getProperty("ImageCachingDuration", "5"));
            }
        }

        public static double DefaultCacheTimeSeconds
        {
            get
            {
                // Read fresh on every access, so a later change to the dictionary entry shows up
                // on the next read.
                return Double.Parse(_getProperty("DefaultCacheTimeSeconds", "15"));
            }
        }

        public static string PortalURL
        {
            get
            {
                return _getProperty("PortalURL", "https://portal.familynet.example");
            }
        }

        // Generic method for fetching properties via the loaded local variables 
        static string _getProperty(string paramName, string defaultValue)
        {
            try
            {
                string s;
                // TryGetValue leaves s null when the key is absent, and the empty check below
                // treats that the same as a stored empty string, so a setting cannot be overridden
                // to empty.
                Environment.variables.TryGetValue(paramName, out s);
                if (string.IsNullOrEmpty(s))
                {
                    s = defaultValue;
                }
                return s;
            }
            catch (Exception)
            {
                // There's been an issue with fetching properties
                return defaultValue;
            }
        }

    }

    // Class to save current state of environment variables
    public class Environment
    {

        // for storing environment parameters loaded at file load time
        public static Dictionary<string, string> variables = new Dictionary<string, string>();

        /// <summary>
        /// Instances carry no state; all values live in the static variables dictionary, which is
        /// shared across the app and read on every property access.
        /// </summary>
        public Environment() {}
    }
}
