/*
 * Drives the app on a simulated phone: each test seeds the stored session, the old app's
 * preferences or the cloud data, starts or restarts the app, then changes connectivity, broadcasts
 * boot intents or revokes VPN consent and waits until pages, dialogs, the native tunnel and the
 * cloud records show the result. The cloud records are shared and are read and written only inside
 * lock (Data.Gate). NewProcess, Store and the Start helpers set up each case, so consent and
 * stored values are put in place before the process starts. Dispose runs after each test and
 * clears the Wi-Fi interface and Android level that the Wi-Fi tests change, so they do not carry
 * into later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using BrivoNex.Navigation;
using BrivoNex.PageModels.Manage;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.PageModels.Protect;
using BrivoNex.Pages.Ingress;
using BrivoNex.Pages.Manage;
using BrivoNex.Pages.Manage.Modals;
using BrivoNex.Pages.Protect;
using BrivoNex.Services;
using CloudApi;
using FreshMvvm;
using IO.Swagger.Model;
using Xamarin.Essentials;
using Xunit;
using Application = Xamarin.Forms.Application;
using Button = Xamarin.Forms.Button;
using Element = Xamarin.Forms.Element;
using IElementController = Xamarin.Forms.IElementController;
using Switch = Xamarin.Forms.Switch;
using VpnService = Android.Net.VpnService;

namespace BrivoNex.Tests
{
    /// <summary>
    /// Jobs 53-57: lost internet, the VPN service kept running, tamper detection, the Wi-Fi MAC
    /// lookup and the old enforcer app's settings; then the cache and restart rules they rest on.
    /// </summary>
    public class AndroidAndOfflineTests : AppTest, IDisposable
    {
        /// <summary>
        /// Name of the shared-preferences file that the first-start migration reads. OldApp opens
        /// it so tests can seed it and check that it was emptied.
        /// </summary>
        const string OldAppPrefs = "com.brivonex.androidenforcer";
        /// <summary>
        /// The device API key stored in the session and registered by AddDeviceKey. The tunnel's
        /// key is compared with it to show which key started the tunnel.
        /// </summary>
        const string DeviceKey = "dkey-phone-test";

        public AndroidAndOfflineTests(AppFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Puts back what these tests change of the phone: no Wi-Fi interface, Android 9.
        /// </summary>
        public void Dispose()
        {
            // A null value removes the variable, so no machine interface stands in for the phone's
            // Wi-Fi in the next test.
            System.Environment.SetEnvironmentVariable(Java.Net.NetworkInterface.WifiSetting, null);
            Android.OS.Build.VERSION.SdkInt = Android.OS.BuildVersionCodes.P;
        }

        [Fact]
        public void Job53_LostInternetShowsNoInternetModalUntilTheConnectionIsBack()
        {
            var dashboard = StartOnLoadedDashboard();

            // Dropping to None must push the no-internet modal. Pressing Try again while still
            // offline only raises a toast and leaves the modal up.
            Connectivity.NetworkAccess = NetworkAccess.None;
            var (page, _) = WaitForPage<NoInternetModalPage, NoInternetModalPageModel>();
            Find<Button>(page).Single(b => b.Text == "Try again").Command.Execute(null);
            // The toast text has an empty title between the two colons.
            WaitFor(() => Dialogs.Contains("Toast: : No internet connection"), "the offline toast");
            Assert.IsType<NoInternetModalPage>(Shown);

            // Coming back online must close the modal, show the restored toast and reload the
            // dashboard underneath it.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            WaitFor(() => Shown is DashboardPage, "the dashboard again");
            Assert.Contains("Toast: : Internet connection restored", Dialogs);
            WaitFor(() => dashboard.PageIsLoaded, "the dashboard reloaded");
        }

        /// <summary>
        /// Issue 18: a closed no-internet modal stops listening, so the next one pops only itself.
        /// </summary>
        [Fact]
        public void NoInternet_TwoOfflineOnlineCyclesLeaveTheLockScreenUp()
        {
            // A user key, Manage mode and a PIN make Start open on the lock (splash) screen rather
            // than the dashboard.
            Store(("UserAPIKey", AppFixture.UserKey), ("UserChosenAppMode", "Manage"), ("UserManagementPIN", "1234"));
            Start();
            WaitForPage<SplashScreenPage, PageModels.Ingress.SplashScreenPageModel>();

            // A second cycle is needed: if the first modal kept listening, the second return to
            // Internet would also pop the lock screen.
            for (int cycle = 1; cycle <= 2; cycle++)
            {
                Connectivity.NetworkAccess = NetworkAccess.None;
                WaitForPage<NoInternetModalPage, NoInternetModalPageModel>();
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                WaitFor(() => Shown is SplashScreenPage, "the lock screen again");
            }
            // Runs any queued UI work, so a late extra pop would already have happened before the
            // page is checked.
            Xamarin.Forms.Forms.RunPending();
            Assert.IsType<SplashScreenPage>(Shown);
            // Exactly one restored toast per cycle. An extra listener would add a third.
            Assert.Equal(2, Dialogs.Count(d => d == "Toast: : Internet connection restored"));
        }

        /// <summary>
        /// Issue 29: a modal that a second one covered listens again once it is back on the screen.
        /// </summary>
        [Fact]
        public void NoInternet_ModalShownAgainClosesWhenTheConnectionIsBack()
        {
            StartOnLoadedDashboard();
            Connectivity.NetworkAccess = NetworkAccess.None;
            WaitForPage<NoInternetModalPage, NoInternetModalPageModel>();
            // Local counts as neither None nor Internet, and here it pushes a second modal over
            // the first (stack depth 2).
            Connectivity.NetworkAccess = NetworkAccess.Local;
            WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 2, "a second modal");

            // The back press closes only the top modal. The first one is on screen again and must
            // react when Internet returns.
            BrivoNex.Droid.MainActivity.instance.OnBackPressed();
            Assert.IsType<NoInternetModalPage>(Shown);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            WaitFor(() => Shown is DashboardPage, "the dashboard again");
        }

        [Fact]
        public void Job54_BootRestartsTheTunnelWhenTheVpnWasOn()
        {
            // The stored state says the VPN was on, with a device key. NewProcess lets the boot
            // broadcast reach a freshly started process.
            Store(("VPNStatus", "True"), ("DeviceAPIKey", DeviceKey));
            VpnService.ConsentGranted = true;
            NewProcess();

            Boot(Intent.ActionBootCompleted);

            // The tunnel starts asynchronously, so the test polls for up to 10 seconds instead of
            // checking once.
            Assert.True(SpinWait.SpinUntil(() => Rltun.NativeTunnel.IsRunning, 10000), "the native tunnel runs");
            Assert.Equal(DeviceKey, Rltun.NativeTunnel.DeviceApiKey);
            Assert.Equal("BrivoNex is active", VpnServiceRunning().ForegroundNotification.ContentText);
        }

        [Fact]
        public void RestartReceiver_StartsOnlyWhenTheVpnWasOnAndConsentIsHeld_AlsoAfterAnUpdate()
        {
            // Three cases in turn: VPN flag off, then flag on without consent (neither starts a
            // service), then consent held on an update broadcast (the tunnel starts).
            Store(("VPNStatus", "False"), ("DeviceAPIKey", DeviceKey));
            VpnService.ConsentGranted = true;
            Boot(Intent.ActionBootCompleted);
            Assert.Empty(Android.App.Service.Running.OfType<VpnService>());

            Store(("VPNStatus", "True"));
            VpnService.ConsentGranted = false;
            Boot(Intent.ActionBootCompleted);
            Assert.Empty(Android.App.Service.Running.OfType<VpnService>());

            VpnService.ConsentGranted = true;
            // ActionMyPackageReplaced is the broadcast sent after the app is updated. It must
            // restart the tunnel just as boot does.
            Boot(Intent.ActionMyPackageReplaced);
            Assert.True(SpinWait.SpinUntil(() => Rltun.NativeTunnel.IsRunning, 10000), "the tunnel runs after an update");
        }

        [Fact]
        public void Job55_RevokedVpnWithTamperPreventionReportsTamperAndSignsOut()
        {
            // Tamper prevention on, tunnel running, device registered as dev-phone through
            // AddDeviceKey.
            var (_, model) = StartProtectOnlyWithTunnel(tamperPrevention: true);
            Assert.True(model.TamperPreventionEnabled);

            // Revoking consent stands for the user taking VPN permission away. WaitForIdle lets
            // the looper finish the resulting callbacks before the asserts run.
            VpnService.Revoke();
            Android.OS.Looper.WaitForIdle();

            lock (Data.Gate)
            {
                Assert.Contains(Data.DeviceEvents, e => e.DeviceId == "dev-phone" && e.EventType == "tamper");
            }
            Assert.Contains(Notifications().Posted, n => (n.ContentText ?? "").StartsWith("BrivoNex has been disabled."));
            // The channel's importance must not be None, or the disabled notice would be hidden.
            Assert.NotEqual(NotificationImportance.None, Notifications().Channels["brivonexvpn"].Importance);
            Assert.False(Rltun.NativeTunnel.IsRunning);
            // Signing out empties the device key and the tamper flag, so a restart finds no device
            // and opens the email sign-in page.
            Assert.Equal("", Session.GetValueByKey("DeviceAPIKey"));
            Assert.Equal("", Session.GetValueByKey("TamperProtectionStatus"));

            NewProcess();
            Start();
            Assert.IsType<IngressEmailPage>(Shown);
        }

        [Fact]
        public void Tamper_RevokeWithTamperPreventionOffStopsTheTunnelButKeepsTheSession()
        {
            // With prevention off the revoke stops the tunnel, but no tamper event is sent and the
            // device key stays.
            StartProtectOnlyWithTunnel(tamperPrevention: false);

            VpnService.Revoke();
            Android.OS.Looper.WaitForIdle();

            Assert.False(Rltun.NativeTunnel.IsRunning);
            lock (Data.Gate)
            {
                Assert.Empty(Data.DeviceEvents);
            }
            Assert.Equal(DeviceKey, Session.GetValueByKey("DeviceAPIKey"));
        }

        [Fact]
        public void Job56_ProtectSwitchRegistersThisPhonesWifiMac()
        {
            // The chosen machine interface plays the phone's Wi-Fi, so its MAC is the one the
            // server must record.
            var (name, mac) = MachineInterface();
            System.Environment.SetEnvironmentVariable(Java.Net.NetworkInterface.WifiSetting, name);

            var model = TurnOnProtectFromMore();

            WaitFor(() => model.ProtectEnabled, "protection on");
            lock (Data.Gate)
            {
                // Exactly one key is issued, carrying that MAC, and the session holds the same
                // key.
                var issued = Assert.Single(Data.DeviceKeys);
                Assert.Equal(mac, issued.Mac);
                Assert.Equal(issued.Key, Session.GetValueByKey("DeviceAPIKey"));
            }
        }

        /// <summary>
        /// Cases are Lollipop with Wi-Fi, Lollipop without, and Android 9 without. With Wi-Fi a key
        /// is issued carrying the MAC; without it the device setup page opens and no key exists.
        /// Protection ends up on in every case.
        /// </summary>
        [Theory]
        [InlineData(Android.OS.BuildVersionCodes.Lollipop, true)]
        [InlineData(Android.OS.BuildVersionCodes.Lollipop, false)]
        [InlineData(Android.OS.BuildVersionCodes.P, false)]
        public void WifiMac_OldAndroidAsksTheWifiManager_NoWifiInterfaceOpensDeviceSetup(Android.OS.BuildVersionCodes sdk, bool wifi)
        {
            var (name, mac) = MachineInterface();
            System.Environment.SetEnvironmentVariable(Java.Net.NetworkInterface.WifiSetting, wifi ? name : null);
            Android.OS.Build.VERSION.SdkInt = sdk;

            var model = TurnOnProtectFromMore();

            if (wifi)
            {
                WaitFor(() => Session.GetValueByKey("DeviceAPIKey") != "", "the device key");
                lock (Data.Gate)
                {
                    Assert.Equal(mac, Assert.Single(Data.DeviceKeys).Mac);
                }
            }
            else
            {
                WaitFor(() => Shown is DeviceSetupPage, "the device setup page");
                Assert.Equal("", Session.GetValueByKey("DeviceAPIKey"));
                lock (Data.Gate)
                {
                    Assert.Empty(Data.DeviceKeys);
                }
            }
            WaitFor(() => model.ProtectEnabled, "protection on");
        }

        [Fact]
        public void Job57_FirstStartCarriesTheOldEnforcerSettingsOver()
        {
            // The server must already know DeviceKey, because the migrated key starts the tunnel.
            AddDeviceKey();
            VpnService.ConsentGranted = true;
            using (var editor = OldApp().Edit())
            {
                // The old app's key, run flag, disable prevention and PIN. The PIN becomes the
                // management PIN and the apiKey entry is removed after copying.
                editor.PutString("apiKey", DeviceKey).PutBoolean("shouldRunVPN", true)
                    .PutBoolean("preventDisable", true).PutString("tamperPin", "2468").Commit();
            }
            // Resets the once-per-process legacy flag, so the migration runs at this start.
            NewProcess();

            Start();

            var (_, model) = WaitForPage<ProtectPage, ProtectPageModel>();
            Assert.True(model.ProtectEnabled);
            Assert.True(model.TamperPreventionEnabled);
            Assert.Equal("2468", Session.GetValueByKey("UserManagementPIN"));
            Assert.Null(OldApp().GetString("apiKey", null));
            WaitFor(() => Rltun.NativeTunnel.IsRunning, "the tunnel with the old app's key");
            Assert.Equal(DeviceKey, Rltun.NativeTunnel.DeviceApiKey);
        }

        [Fact]
        public void LegacyMigration_CopiesOnlyTrueFlags_DropsTamperWithoutPin_AndRunsOnce()
        {
            using (var editor = OldApp().Edit())
            {
                // Run flag false and prevention true without a PIN: the false flag is not copied,
                // and prevention is stored as "False" because no PIN backs it.
                editor.PutBoolean("shouldRunVPN", false).PutBoolean("preventDisable", true).Commit();
            }
            NewProcess();

            Assert.Equal("False", new SessionService().GetValueByKey("TamperProtectionStatus"));
            Assert.Equal("", new SessionService().GetValueByKey("VPNStatus"));
            Assert.Equal("", new SessionService().GetValueByKey("DeviceAPIKey"));
            Assert.False(OldApp().GetBoolean("preventDisable", false), "the old app's store is wiped");

            // No NewProcess here, so the migration has already run in this process and a key
            // written now is never picked up.
            using (var editor = OldApp().Edit())
            {
                editor.PutString("apiKey", DeviceKey).Commit();
            }
            Assert.Equal("", new SessionService().GetValueByKey("DeviceAPIKey"));
        }

        [Fact]
        public void Cache_FreshEntryAnswers_ExpiredOrForcedFetches_FailedFetchUsesTheExpiredCopy()
        {
            Start();
            var factory = FreshIOC.Container.Resolve<IDataFactory>();
            factory.SetUserAPICredentials(AppFixture.UserKey);
            // Lifetime 60, not forced: the first call fetches and caches the user.
            var first = Complete(Session.GetCachedAsync("User", factory.GetAuthenticatedUser(CredType.USER), 60, false));
            Assert.Equal(AppFixture.Email, first.Email);
            lock (Data.Gate)
            {
                Data.UserByKey(AppFixture.UserKey).Email = "alex.new@household.test";
            }

            // The server copy has changed, but the unforced call still answers from the fresh
            // cache, while force fetches the new email.
            Assert.Equal(AppFixture.Email, Complete(GetUser(factory, false)).Email);
            Assert.Equal("alex.new@household.test", Complete(GetUser(factory, true)).Email);

            // A lifetime of 0 puts back the old user already expired, so the unforced call fetches
            // again.
            Session.SetCache("User", first, 0);
            Assert.Equal("alex.new@household.test", Complete(GetUser(factory, false)).Email);

            Session.SetCache("User", first, 0);
            lock (Data.Gate)
            {
                Data.UserByKey(AppFixture.UserKey).ApiKey = "ukey-revoked";
            }
            // Expired entry and a revoked key: the fetch fails and the expired copy is returned
            // instead.
            Assert.Equal(AppFixture.Email, Complete(GetUser(factory, false)).Email);

            Session.RemoveFromCache("User");
            // With no cached copy, the fetch failure reaches the caller.
            Assert.ThrowsAny<Exception>(() => Complete(GetUser(factory, false)));
        }

        /// <summary>
        /// Issue 29: a call that the retry helper wraps is made again after a dropped network.
        /// </summary>
        [Fact]
        public void GroupsLoadIsMadeAgainOnceTheNetworkIsBack()
        {
            Start();
            var factory = FreshIOC.Container.Resolve<IDataFactory>();
            factory.SetUserAPICredentials(AppFixture.UserKey);
            Task<System.Collections.ObjectModel.Collection<CommonGroupResponse>> groups;
            // The groups call starts while the cloud is unreachable. The 500 ms sleep keeps it
            // unreachable long enough for an attempt to fail inside the block; after disposal the
            // retried call must succeed.
            using (CloudUnreachable())
            {
                groups = factory.GetGroups("acct-1001", CredType.USER);
                Thread.Sleep(500);
            }
            Assert.NotEmpty(Complete(groups));
        }

        /// <summary>
        /// Issue 29: the cached account answers only for its own ID.
        /// </summary>
        [Fact]
        public void CachedAccountIsNotServedForAnotherAccount()
        {
            Start();
            lock (Data.Gate)
            {
                // A second user and account in the same organization give a second valid account
                // ID.
                Data.Users.Add(new UserRecord { Email = "sam@other.test", Password = "pw", ApiKey = "ukey-other-sam", AccountId = "acct-2002", OrganizationId = "org-1" });
                Data.Accounts.Add(new AccountRecord { Id = "acct-2002" });
            }
            var factory = FreshIOC.Container.Resolve<IDataFactory>();
            factory.SetUserAPICredentials(AppFixture.UserKey);
            Assert.Equal("acct-1001", Complete(Session.GetAccountAsync("acct-1001")).Id);
            factory.SetUserAPICredentials("ukey-other-sam");
            // After acct-1001 is cached, asking for acct-2002 must fetch that account, not return
            // the cached one.
            Assert.Equal("acct-2002", Complete(Session.GetAccountAsync("acct-2002")).Id);
        }

        [Fact]
        public void Restart_FindsTheStoredSessionAndTheExpiredCachedUserAgain()
        {
            Start();
            var factory = FreshIOC.Container.Resolve<IDataFactory>();
            factory.SetUserAPICredentials(AppFixture.UserKey);
            var user = Complete(factory.GetAuthenticatedUser(CredType.USER));
            // Lifetime 0 leaves the cached user expired. The key revoked below makes a live fetch
            // fail, so after restart only the stored session and the expired copy can sign the
            // user in.
            Session.SetCache("User", user, 0);
            Session.SetStringValueByKey("UserAPIKey", AppFixture.UserKey);
            Session.SetStringValueByKey("UserManagementPIN", "1357");
            lock (Data.Gate)
            {
                Data.UserByKey(AppFixture.UserKey).ApiKey = "ukey-revoked";
            }

            NewProcess();
            Start();

            // The tabbed container as main page shows that the restarted app signed in, and the
            // PIN survived the restart.
            Assert.IsType<RLTabbedNavigationContainer>(Application.Current.MainPage);
            Assert.Equal("1357", Session.GetValueByKey("UserManagementPIN"));
        }

        // --- helpers ---

        /// <summary>
        /// A new process of the app: the phone forgets what it held in memory, and the app's
        /// once-per-process legacy check starts over as a new process's statics would.
        /// </summary>
        static void NewProcess()
        {
            // The phone drops what the process held in memory.
            Android.App.Application.ResetProcess();
            // Looked up by name through reflection. If the private static field is renamed,
            // GetField returns null and this line throws.
            typeof(JustSettings).GetField("legacyCheckDone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>
        /// Each pair is written through a new SessionService, in the order given.
        /// </summary>
        static void Store(params (string Key, string Value)[] values)
        {
            var session = new SessionService();
            foreach (var (key, value) in values)
            {
                session.SetStringValueByKey(key, value);
            }
        }

        static void Boot(string action)
        {
            // WaitForIdle after the broadcast makes the receivers' work finish before the caller
            // asserts.
            Android.App.Application.Context.SendBroadcast(new Intent(action));
            Android.OS.Looper.WaitForIdle();
        }

        static ISharedPreferences OldApp()
        {
            return Android.App.Application.Context.GetSharedPreferences(OldAppPrefs, FileCreationMode.Private);
        }

        static Task<CommonUserReturn> GetUser(IDataFactory factory, bool force)
        {
            // Each call asks for a new fetch task, so every lookup can fetch the user anew when
            // the cache does not answer.
            return Session.GetCachedAsync("User", factory.GetAuthenticatedUser(CredType.USER), 60, force);
        }

        void AddDeviceKey()
        {
            // The key is registered on the server for dev-phone with a fixed MAC. Locked like
            // every other access to the shared cloud data.
            lock (Data.Gate)
            {
                Data.DeviceKeys.Add(new DeviceKeyRecord { Key = DeviceKey, DeviceId = "dev-phone", Mac = "3C:22:FB:10:00:01" });
            }
        }

        /// <summary>
        /// A registered phone in protect-only mode with the VPN on: the app starts on the Protect
        /// page, which brings the tunnel up.
        /// </summary>
        (ProtectPage, ProtectPageModel) StartProtectOnlyWithTunnel(bool tamperPrevention)
        {
            AddDeviceKey();
            // bool.ToString gives "True" or "False", the same strings the app stores for the
            // tamper flag.
            Store(("DeviceAPIKey", DeviceKey), ("UserChosenAppMode", "Protect"), ("UserManagementPIN", "1234"),
                ("VPNStatus", "True"), ("TamperProtectionStatus", tamperPrevention.ToString()));
            VpnService.ConsentGranted = true;
            Start();
            var shown = WaitForPage<ProtectPage, ProtectPageModel>();
            // Returns only once the tunnel runs, so callers can revoke it at once.
            WaitFor(() => Rltun.NativeTunnel.IsRunning, "the native tunnel");
            return shown;
        }

        /// <summary>
        /// Signed in, More, Protect, then the Mobile Protection switch on.
        /// </summary>
        ProtectPageModel TurnOnProtectFromMore()
        {
            StartOnLoadedDashboard();
            var tabs = (RLTabbedNavigationContainer)Application.Current.MainPage;
            // Children[2] is the third tab, which holds the menu.
            tabs.CurrentPage = tabs.Children[2];
            var (_, menu) = WaitForPage<MenuPage, MenuPageModel>();
            // The menu items load after the page appears, so the test waits for the Protect entry
            // before selecting it.
            WaitFor(() => menu.AppMenuItems.Any(i => i.Id == "Protect"), "the Protect entry");
            menu.AppMenuItems.First(i => i.Id == "Protect").OnSelected.Execute(null);
            var (page, model) = WaitForPage<ProtectPage, ProtectPageModel>();
            WaitFor(() => model.Loaded, "the Protect page loaded");
            // The first switch in tree order is the one toggled. The method returns before
            // protection has taken effect, so callers wait on ProtectEnabled.
            Find<Switch>(page).First().IsToggled = true;
            return model;
        }

        static DashboardPageModel StartOnLoadedDashboard()
        {
            // Signs in, then waits for the dashboard's data so later steps don't race its loading.
            StartSignedIn();
            var (_, dashboard) = WaitForPage<DashboardPage, DashboardPageModel>();
            WaitFor(() => dashboard.PageIsLoaded, "the dashboard loaded");
            return dashboard;
        }

        /// <summary>
        /// This machine's first interface with a hardware address, and that address as the
        /// server writes it.
        /// </summary>
        static (string Name, string Mac) MachineInterface()
        {
            // Skips names containing "wlan" and interfaces with all-zero addresses, such as
            // loopback. First throws if no interface qualifies.
            var machine = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .First(i => !i.Name.ToLowerInvariant().Contains("wlan")
                    && i.GetPhysicalAddress().GetAddressBytes().Any(b => b != 0));
            // BitConverter gives uppercase hex joined by dashes. For bytes 3C 22 it gives "3C-22",
            // which becomes "3C:22", the format the server records.
            return (machine.Name, BitConverter.ToString(machine.GetPhysicalAddress().GetAddressBytes()).Replace("-", ":"));
        }

        static Android.App.Service VpnServiceRunning()
        {
            // Single throws unless exactly one VPN service is running.
            return Android.App.Service.Running.Single(s => s is VpnService);
        }

        static NotificationManager Notifications()
        {
            return (NotificationManager)Android.App.Application.Context.GetSystemService(Java.Lang.Class.FromType(typeof(NotificationManager)));
        }

        static IEnumerable<T> Find<T>(Element root) where T : Element
        {
            // Walks the logical tree depth-first and lazily, yielding each match before its
            // descendants. First therefore picks the earliest element in that order.
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var found in Find<T>(child))
                {
                    yield return found;
                }
            }
        }
    }
}
