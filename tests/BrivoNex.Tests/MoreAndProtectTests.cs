/*
 * UI-level xUnit tests for the More tab, the settings page and the Protect page. They drive the
 * running app through its page models and Forms controls, then assert on the fake server's
 * recorded data, the session store and the Android and tunnel fakes. Each test reaches its screen
 * through one of two helpers. OpenMore signs in, waits for the dashboard and selects the More tab.
 * StartProtectOnly seeds a device key and session values, then starts the activity in protect
 * mode. Changes to fake data, entitlements, consent flags or environment variables are made before
 * those helpers start the app, and WaitFor/WaitForPage poll for asynchronous results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoNex.Droid;
using BrivoNex.PageModels.Ingress;
using BrivoNex.PageModels.Manage;
using BrivoNex.PageModels.Protect;
using BrivoNex.Pages.Ingress;
using BrivoNex.Pages.Manage;
using BrivoNex.Pages.Protect;
using CloudApi;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BrivoNex.Tests
{
    /// <summary>
    /// Jobs 45-52: the More tab (account, version, attributions, app locking) and Protect (VPN,
    /// tamper prevention, upgrade, leaving protect-only mode), with their rules and error paths.
    /// </summary>
    public class MoreAndProtectTests : AppTest
    {
        /// <summary>
        /// Registered with the fake server's device keys and stored in the session as DeviceAPIKey
        /// by StartProtectOnly, so Job49 can check that the tunnel was started with this same key.
        /// </summary>
        const string DeviceKey = "dkey-test-phone";

        /// <summary>
        /// Consent-request count captured by StartProtectOnly just before Start, so Job49 measures
        /// only the requests caused by its own toggle: a count of 3 before and 4 after gives the
        /// expected 1.
        /// </summary>
        int _consentBefore;

        public MoreAndProtectTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Job45_ManageAccountOpensTheOrganisationsSsoPage()
        {
            // OpenMore only waits for the Settings entry, so the Manage Account entry is polled
            // separately before Single requires exactly one match.
            var menu = OpenMore();
            WaitFor(() => menu.AppMenuItems.Any(i => i.Text == "Manage Account"), "the Manage Account entry");
            menu.AppMenuItems.Single(i => i.Text == "Manage Account").OnSelected.Execute(null);

            var (page, browser) = WaitForPage<BrowserPage, BrowserPageModel>();
            SsoRecord sso;
            // Data is read under Data.Gate, the lock this file takes wherever it touches Data;
            // Single also asserts that exactly one SSO redirect was requested.
            lock (Data.Gate)
            {
                sso = Data.SsoRedirects.Single();
            }
            Assert.Equal(("acct-1001", "AppMenu"), (sso.AccountId, sso.Action));
            // The browser model must point at the very URL the server recorded, and the web view
            // must then actually load it while the page is shown.
            Assert.Equal(sso.Url, browser.WebSource);
            var web = page.FindByName<FormsWebView>("WebContent");
            WaitFor(() => web.LoadedSources.Contains(sso.Url) && browser.ShowPage, "the SSO page loaded");
        }

        [Fact]
        public void Job46_MoreTabShowsWhoIsSignedInAndTheAppVersion()
        {
            var menu = OpenMore();
            var page = (MenuPage)Shown;
            var list = page.FindByName<Syncfusion.ListView.XForms.SfListView>("AppMenuListView");
            // Texts returns an array, so Contains needs a label whose whole text equals the value;
            // with a build of 42 the footer must hold a label reading exactly "(42)".
            var version = Xamarin.Essentials.AppInfo.VersionString;
            var build = "(" + Xamarin.Essentials.AppInfo.BuildString + ")";
            // Header and footer labels are polled because the list view may build them after the
            // menu model reports loaded.
            WaitFor(() => Texts(list.HeaderView).Contains(AppFixture.Email), "the signed-in email");
            WaitFor(() => Texts(list.FooterView).Contains(version) && Texts(list.FooterView).Contains(build), "the version and build");
            Assert.Equal(AppFixture.Email, menu.EmailAddress);
        }

        [Fact]
        public void Job47_OpenSourceAttributionsOpenInTheBrowser()
        {
            OpenMore();
            var list = ((MenuPage)Shown).FindByName<Syncfusion.ListView.XForms.SfListView>("AppMenuListView");
            // Waiting for the footer keeps Descendants from walking a null view before the list
            // has created it.
            WaitFor(() => list.FooterView != null, "the menu footer");
            var button = Descendants(list.FooterView).OfType<Button>().Single(b => b.Text == "Open Source Software Attributions");
            ((IButtonController)button).SendClicked();

            var (page, browser) = WaitForPage<BrowserPage, BrowserPageModel>();
            const string url = "https://static.example/App/OpenSourceAttributions.html";
            Assert.Equal(url, browser.WebSource);
            var web = page.FindByName<FormsWebView>("WebContent");
            // SequenceEqual means that this URL and nothing else was loaded, so there were no
            // redirects; unlike the upgrade page in Job51, no script is injected.
            WaitFor(() => web.LoadedSources.SequenceEqual(new[] { url }) && browser.ShowPage, "the attributions loaded");
            Assert.Empty(web.InjectedScripts);
        }

        [Fact]
        public void Job48_SettingsSwitchTurnsAppLockingOnAndOff()
        {
            var (page, settings) = OpenSettings();
            // The settings page holds exactly one switch, and it starts off.
            var toggle = Descendants(page).OfType<Switch>().Single();
            Assert.False(toggle.IsToggled);

            toggle.IsToggled = true;
            // The session stores the inverse flag: switching locking on writes "False" to
            // AppLockingDisabled, and switching it off writes "True".
            Assert.Equal("False", Session.GetValueByKey("AppLockingDisabled"));
            Assert.Equal("lock and require a PIN to re-open", settings.AppLockingStatusText);

            toggle.IsToggled = false;
            Assert.Equal("True", Session.GetValueByKey("AppLockingDisabled"));
            Assert.Equal("not lock", settings.AppLockingStatusText);
        }

        [Fact]
        public void Job49_MobileProtectionSwitchStartsAndStopsTheTunnel()
        {
            StartProtectOnly();
            var (page, protect) = WaitForProtectPage();
            // The first switch on the Protect page is the VPN switch; the last one is tamper
            // prevention.
            var vpn = Descendants(page).OfType<Switch>().First();

            vpn.IsToggled = true;
            // Lets work queued on the Android main looper run before the tunnel state is polled.
            Android.OS.Looper.WaitForIdle();
            WaitFor(() => Rltun.NativeTunnel.IsRunning, "the tunnel to run");
            // Exactly one consent request has to come from this single toggle.
            Assert.Equal(1, Android.Net.VpnService.ConsentRequests - _consentBefore);
            Assert.Equal(DeviceKey, Rltun.NativeTunnel.DeviceApiKey);
            Assert.True(protect.ProtectEnabled);
            Assert.True(vpn.IsToggled);
            Assert.Equal("True", Session.GetValueByKey("VPNStatus"));

            vpn.IsToggled = false;
            Android.OS.Looper.WaitForIdle();
            WaitFor(() => !Rltun.NativeTunnel.IsRunning, "the tunnel to stop");
            Assert.Equal("False", Session.GetValueByKey("VPNStatus"));
            Assert.False(protect.ProtectEnabled);
        }

        [Fact]
        public void Job50_TamperPreventionTurnsOnOnlyAfterThePin()
        {
            StartProtectOnly();
            var (page, protect) = WaitForProtectPage();
            Assert.True(protect.ShowManageButton);
            var tamper = Descendants(page).OfType<Switch>().Last();

            tamper.IsToggled = true;
            // Turning tamper prevention on opens the PIN screen first and resets the switch to off
            // until the PIN is accepted.
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
            Assert.False(tamper.IsToggled);
            // This PIN screen can be backed out of and does not offer fingerprint.
            Assert.True(splash.Back);
            Assert.False(splash.AllowFingerprint);
            // "1234" matches the UserManagementPIN stored by StartProtectOnly.
            EnterPin(splash, "1234");

            WaitFor(() => Shown is ProtectPage, "the protect page again");
            Assert.Equal("True", Session.GetValueByKey("TamperProtectionStatus"));
            Assert.True(tamper.IsToggled);
            // Once tamper prevention is on, the Manage button is hidden.
            Assert.False(protect.ShowManageButton);
        }

        [Fact]
        public void Job51_UpgradeToPlusOpensThePortalSignedIn()
        {
            var (page, protect) = OpenProtectFromMore();
            // The user signed in by OpenMore lacks the Protect entitlement here, so the upgrade
            // panel is the one shown.
            Assert.True(protect.DontAllowProtect);
            var upgrade = Descendants(page).OfType<Button>().Single(b => b.Text == "UPGRADE TO PLUS");
            ((IButtonController)upgrade).SendClicked();

            var (browserPage, browser) = WaitForPage<BrowserPage, BrowserPageModel>();
            var portal = Fixture.Server.Address;
            Assert.Equal(portal + "/auth", browser.WebSource);
            var web = browserPage.FindByName<FormsWebView>("WebContent");
            // The portal is reached through its auth URL and then goes on to the upgrade page, and
            // one script is injected along the way.
            WaitFor(() => web.LoadedSources.SequenceEqual(new[] { portal + "/auth", portal + "/user/plus?hn=true" }), "the upgrade page");
            Assert.Single(web.InjectedScripts);
        }

        [Fact]
        public void Job52_ManageButtonLeavesProtectOnlyModeForSignIn()
        {
            StartProtectOnly();
            var (page, protect) = WaitForProtectPage();
            var manage = Descendants(page).OfType<Button>().Single(b => b.Text == "Manage BrivoNex");
            Assert.True(manage.IsVisible);
            ((IButtonController)manage).SendClicked();

            WaitFor(() => Shown is IngressEmailPage, "the email page");
            // Leaving protect-only mode clears the stored device key; both null and empty count as
            // cleared.
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("DeviceAPIKey")));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public void EverywhereEntitlementDecidesProtectOrUpgradePanel(int value)
        {
            // A value of 1 grants the entitlement and 0 withholds it; any nonzero value counts as
            // allowed.
            Grant("ALLOW_EVERYWHERE_APP", value);
            var (page, protect) = OpenProtectFromMore();

            Assert.Equal(value != 0, protect.AllowProtect);
            Assert.Equal(value == 0, protect.DontAllowProtect);
            Assert.False(protect.ShowManageButton);
            var upgrade = Descendants(page).OfType<Button>().Single(b => b.Text == "UPGRADE TO PLUS");
            // VisibleOnPage is used because a control can have IsVisible true while a hidden
            // parent panel keeps it off screen.
            Assert.Equal(value == 0, VisibleOnPage(upgrade));
            var vpn = Descendants(page).OfType<Switch>().First();
            Assert.Equal(value != 0, VisibleOnPage(vpn));
        }

        [Fact]
        public void ProtectStartErrorShowsItsToast()
        {
            // The user declines the VPN consent and flips the switch again before the answer came
            // back: the second start cannot register its result receiver and fails.
            Android.Net.VpnService.UserAcceptsConsent = false;
            StartProtectOnly();
            var (page, protect) = WaitForProtectPage();
            var vpn = Descendants(page).OfType<Switch>().First();

            vpn.IsToggled = true;
            vpn.IsToggled = true;
            // Dialogs records each message with its kind as a prefix, and the match here is on the
            // whole entry.
            WaitFor(() => Dialogs.Contains("Toast: : There was an error starting Protect mode."), "the error toast");
            // Queued looper work runs before the check that nothing was left running or stored as
            // on.
            Android.OS.Looper.WaitForIdle();
            Assert.False(protect.ProtectEnabled);
            Assert.Equal("False", Session.GetValueByKey("VPNStatus"));
            Assert.False(Rltun.NativeTunnel.IsRunning);
        }

        [Fact]
        public void AppLockingStoredInSettingsDecidesTheResumeLock()
        {
            // A delay of zero makes any trip to the background long enough to trigger the lock;
            // the finally block removes the key from this static dictionary afterwards.
            BrivoNex.Helpers.Environment.variables["SecondsBeforeAppLocks"] = "0";
            try
            {
                var (page, _) = OpenSettings();
                var activity = MainActivity.instance;

                // Locking off (as stored at sign-in): back from the background, no PIN asked.
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformStart();
                activity.PerformResume();
                Assert.IsType<SettingsPage>(Shown);

                Descendants(page).OfType<Switch>().Single().IsToggled = true;
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformStart();
                activity.PerformResume();
                var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
                // Unlike the tamper PIN screen in Job50, this lock screen has Back set to false.
                Assert.False(splash.Back);
                // No fingerprint sensor here: the lock asks for the PIN.
                WaitFor(() => Dialogs.Contains("Toast: : Enter your BrivoNex PIN."), "the PIN request");
            }
            finally
            {
                BrivoNex.Helpers.Environment.variables.Remove("SecondsBeforeAppLocks");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MoreEntriesFollowTheOrganisationsSsoAndSupportPlugin(bool offered)
        {
            // With offered false, the organisation loses its SSO path and all its plugins before
            // the app starts.
            if (!offered)
            {
                lock (Data.Gate)
                {
                    var organization = Data.Organizations.Single();
                    organization.SsoPath = null;
                    organization.Plugins.Clear();
                }
            }
            var menu = OpenMore();
            var ids = menu.AppMenuItems.Select(i => i.Id).ToArray();
            // Billing and Support both follow the offered flag, while Protect and Settings are
            // present either way.
            Assert.Equal(offered, ids.Contains("Billing"));
            Assert.Equal(offered, ids.Contains("Support"));
            Assert.Contains("Protect", ids);
            Assert.Contains("Settings", ids);
        }

        [Fact]
        public void TamperPreventionOnRefusesWrongPinAndProtectionOff()
        {
            // With tamperOn, consent is already granted and both VPNStatus and
            // TamperProtectionStatus start as "True".
            StartProtectOnly(tamperOn: true);
            var (page, protect) = WaitForProtectPage();
            Assert.True(protect.TamperPreventionEnabled);
            Assert.False(protect.ShowManageButton);
            var switches = Descendants(page).OfType<Switch>().ToArray();

            // Protection cannot be turned off while tamper prevention is on.
            switches[0].IsToggled = false;
            WaitFor(() => Dialogs.Contains("Alert: : You must disable tamper protection before you can manage protection."), "the refusal");
            // The refused change is undone, so the VPN switch shows on again.
            Assert.True(switches[0].IsToggled);
            Assert.Equal("True", Session.GetValueByKey("VPNStatus"));

            // A wrong PIN leaves tamper prevention on; cancelling too.
            switches[1].IsToggled = false;
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
            EnterPin(splash, "9999");
            WaitFor(() => Dialogs.Contains("Toast: : PIN is incorrect"), "the wrong PIN toast");
            // After a wrong PIN the PIN screen stays up; cancelling then returns to the Protect
            // page with tamper prevention still on.
            Assert.IsType<SplashScreenPage>(Shown);
            splash.onCancelClicked.Execute(null);
            WaitFor(() => Shown is ProtectPage, "the protect page again");
            Assert.Equal("True", Session.GetValueByKey("TamperProtectionStatus"));
            Assert.True(switches[1].IsToggled);
            Assert.True(protect.TamperPreventionEnabled);
        }

        /// <summary>
        /// Registers the device key on the fake server, sets up the app's services and writes
        /// protect mode, device key and PIN into the session. The session is saved before Start so
        /// that the launched activity opens straight into protect mode.
        /// </summary>
        MainActivity StartProtectOnly(bool tamperOn = false)
        {
            lock (Data.Gate)
            {
                Data.DeviceKeys.Add(new DeviceKeyRecord { Key = DeviceKey, DeviceId = "dev-phone", Mac = "3C:22:FB:10:00:01" });
            }
            App.SetupIOC(false);
            Session.SetStringValueByKey("DeviceAPIKey", DeviceKey);
            Session.SetStringValueByKey("UserChosenAppMode", "Protect");
            Session.SetStringValueByKey("UserManagementPIN", "1234");
            if (tamperOn)
            {
                // Pre-granted consent lets the tunnel run without a new consent request.
                Android.Net.VpnService.ConsentGranted = true;
                Session.SetStringValueByKey("VPNStatus", "True");
                Session.SetStringValueByKey("TamperProtectionStatus", "True");
            }
            Session.SaveSession();
            // The count is taken after all setup, so only requests made after Start are measured.
            _consentBefore = Android.Net.VpnService.ConsentRequests;
            return Start();
        }

        static (ProtectPage Page, ProtectPageModel Model) WaitForProtectPage()
        {
            var (page, model) = WaitForPage<ProtectPage, ProtectPageModel>();
            // The page can appear before its model has loaded, so the test waits for Loaded before
            // touching the switches.
            WaitFor(() => model.Loaded, "the protect page loaded");
            return (page, model);
        }

        static MenuPageModel OpenMore()
        {
            StartSignedIn();
            // The user taps More once the dashboard has loaded (its loading writes the session).
            var (_, dashboard) = WaitForPage<DashboardPage, DashboardPageModel>();
            WaitFor(() => dashboard.Groups?.Count > 0 && dashboard.PageIsLoaded, "the dashboard loaded");
            // The main page is taken to be the tab container, and the More tab is chosen by its
            // title.
            var tabs = (TabbedPage)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children.Single(c => c.Title == "More");
            var (_, menu) = WaitForPage<MenuPage, MenuPageModel>();
            // The Settings entry appearing serves as the sign that the menu items have been built.
            WaitFor(() => menu.Loaded && menu.AppMenuItems.Any(i => i.Id == "Settings"), "the menu loaded");
            return menu;
        }

        static (SettingsPage Page, SettingsPageModel Model) OpenSettings()
        {
            var menu = OpenMore();
            menu.AppMenuItems.Single(i => i.Id == "Settings").OnSelected.Execute(null);
            return WaitForPage<SettingsPage, SettingsPageModel>();
        }

        static (ProtectPage Page, ProtectPageModel Model) OpenProtectFromMore()
        {
            var menu = OpenMore();
            menu.AppMenuItems.Single(i => i.Id == "Protect").OnSelected.Execute(null);
            return WaitForProtectPage();
        }

        static void EnterPin(SplashScreenPageModel splash, string pin)
        {
            // Each character is sent as its own number click, so "1234" becomes the commands "1",
            // "2", "3" and "4", in that order.
            foreach (var digit in pin)
            {
                splash.OnNumberClicked.Execute(digit.ToString());
            }
        }

        static bool VisibleOnPage(VisualElement element)
        {
            // Walks up from the element through its parents; the first hidden VisualElement, the
            // element itself included, makes the result false, and parents that are not
            // VisualElements are skipped.
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        static string[] Texts(Element root)
        {
            // A null root gives an empty array, so polling inside WaitFor never throws before a
            // header or footer exists; labels whose text is null appear as null entries.
            return root == null ? new string[0] : Descendants(root).OfType<Label>().Select(l => l.Text).ToArray();
        }
    }
}
