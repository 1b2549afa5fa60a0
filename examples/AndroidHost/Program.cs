using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrivoNex.Droid;
using Xamarin.Forms;

namespace BrivoNex.AndroidHost
{
    /// <summary>
    /// Does what the Android host does for the app and no more: fills the settings from the
    /// process environment, creates MainActivity and runs its lifecycle, then prints the page shown.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// The settings that LocalSettings reads.
        /// </summary>
        public static readonly string[] SettingNames =
        {
            "LoginEmail", "LoginPassword", "LoginMAC", "OverrideAPIBaseURL", "StaticURL", "PortalURL",
            "ResetModeUponLogout", "ResetDeviceAPIKeyUponLogout", "ResetLegacyStorageFlagUponLogout",
            "SecondsBeforeAppLocks", "ResetUserManagementPINUponLogout", "UserManagementPIN",
            "VisitsPerPage", "ImageCachingDuration", "DefaultCacheTimeSeconds"
        };

        public static void Main()
        {
            foreach (var name in SettingNames)
            {
                var value = System.Environment.GetEnvironmentVariable(name);
                if (value != null)
                {
                    BrivoNex.Helpers.Environment.variables[name] = value;
                }
            }
            Start();
            // Lets the first page load what it shows, as the phone's main thread would.
            Forms.RunUntil(() => false, TimeSpan.FromSeconds(2));
            Console.WriteLine(Describe(ShownPage()));
        }

        /// <summary>
        /// Creates MainActivity and runs it as Android would: create, start, resume.
        /// </summary>
        public static MainActivity Start()
        {
            var activity = new MainActivity();
            activity.PerformCreate(new Android.OS.Bundle());
            activity.PerformStart();
            activity.PerformResume();
            Forms.RunPending();
            return activity;
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the current page of the main page.
        /// </summary>
        public static Page ShownPage()
        {
            var main = Application.Current.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                if (page is NavigationPage navigation)
                {
                    page = navigation.CurrentPage;
                }
                else if (page is TabbedPage tabs)
                {
                    page = tabs.CurrentPage;
                }
                else
                {
                    return page;
                }
            }
        }

        /// <summary>
        /// The page's type and the texts of its visible labels, entries and buttons, one a line.
        /// </summary>
        public static string Describe(Page page)
        {
            var text = new StringBuilder(page?.GetType().FullName ?? "(no page)").AppendLine();
            if (page != null)
            {
                _describe(page, text);
            }
            return text.ToString();
        }

        static void _describe(Element element, StringBuilder text)
        {
            // The phone shows nothing of a hidden element, its children included.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    text.AppendLine("label: " + label.Text);
                    break;
                case Entry entry:
                    text.AppendLine("entry: " + (string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text));
                    break;
                case Button button when !string.IsNullOrEmpty(button.Text):
                    text.AppendLine("button: " + button.Text);
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                _describe(child, text);
            }
        }
    }
}
