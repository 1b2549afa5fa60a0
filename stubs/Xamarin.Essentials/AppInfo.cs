// Stands in for Xamarin.Essentials' AppInfo (the served package throws for it outside a phone):
// the version comes from the app assembly, the one that holds the running Application.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// Major.Minor.Build of the app assembly's version, e.g. "1.0.0".
        /// </summary>
        public static string VersionString
        {
            get { return _AppVersion().ToString(3); }
        }

        /// <summary>
        /// The revision of the app assembly's version, e.g. "0".
        /// </summary>
        public static string BuildString
        {
            get { return _AppVersion().Revision.ToString(); }
        }

        private static Version _AppVersion()
        {
            var assembly = Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
            return assembly.GetName().Version;
        }
    }
}
