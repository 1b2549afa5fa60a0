/*
 * Drives the app end to end through set-up: sign-in, router pairing, mode choice, PIN setup,
 * Protect device registration on Android and iOS, unlocking, PIN reset, logout, and the paths
 * where each is refused. Each test first arranges the shared fake cloud data under Data.Gate or
 * the stored session through PresetSession. It then calls Start, sets page-model properties and
 * executes commands as a user would, and waits on the shown page, dialog texts or session keys.
 * SignIn walks the email and password pages so a test lands on the page it needs. Descendants and
 * Tap reach into the element tree. Some environment switches, such as the Wi-Fi interface, the
 * lock window and the fingerprint sensor, are restored in finally blocks.
 */
using System;
using System.Linq;
using BrivoNex.Controls;
using BrivoNex.Models.Manage.Dashboard;
using BrivoNex.PageModels.Ingress;
using BrivoNex.PageModels.Manage;
using BrivoNex.Pages.Ingress;
using BrivoNex.Pages.Manage;
using BrivoNex.Navigation;
using CloudApi;
using MonkeyCache.FileStore;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BrivoNex.Tests
{
    /// <summary>
    /// Jobs 3 to 10: pairing, mode choice, PIN, device registration (Android and iOS), unlock,
    /// PIN reset and logout, and the rules and error paths they rest on.
    /// </summary>
    public class SetUpTests : AppTest
    {
        /// <summary>
        /// The code that the fake cloud pairs to router rtr-1 in Job03; the refusal test reuses it
        /// once another account already holds rtr-1.
        /// </summary>
        const string PairingCode = "482915736041827";

        /// <summary>
        /// Hands the shared fixture to AppTest.
        /// </summary>
        public SetUpTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Job03_TypedPairingCodePairsTheRouterAndRoutingContinues()
        {
            // The fake data is read and changed under Data.Gate throughout these tests; clearing
            // the seed account's router is what makes sign-in stop at the pairing page.
            lock (Data.Gate)
            {
                Data.Account("acct-1001").RouterId = null;
            }
            Start();
            // SignIn returns only once the pairing page is shown, with its page model.
            var (_, pair) = SignIn<PairHardwarePage, PairHardwarePageModel>();

            pair.PairingCode = PairingCode;
            // Submission does not finish inline, so the test polls the fake data and the shown
            // page rather than asserting at once.
            pair.OnPCSubmitted.Execute(null);

            WaitFor(() => Data.Account("acct-1001").RouterId == "rtr-1", "the router paired to the account");
            // After pairing, routing goes on to the mode choice, and the user key from sign-in
            // stays in the session.
            WaitForPage<ChoicePage, ChoicePageModel>();
            Assert.Equal(AppFixture.UserKey, Session.GetValueByKey("UserAPIKey"));
        }

        [Fact]
        public void Job04_ChoosingManageStoresTheModeAndAsksForAPin()
        {
            // Without this grant AllowProtect stays false, as the choice test below shows.
            Grant("ALLOW_EVERYWHERE_APP");
            Start();
            var (_, choice) = SignIn<ChoicePage, ChoicePageModel>();
            // AllowProtect is set only when the page's entitlement check ends, so it is awaited
            // before choosing.
            WaitFor(() => choice.AllowProtect, "the Protect entitlement");

            choice.ManageIsEnabled = true;
            choice.OnChoiceSubmitted.Execute(null);

            WaitForPage<PINSetupPage, PINSetupPageModel>();
            // The chosen mode is stored in the session as the plain string "Manage".
            Assert.Equal("Manage", Session.GetValueByKey("UserChosenAppMode"));
        }

        [Fact]
        public void Job05_FourDigitPinIsStoredAndTheManageTabsOpen()
        {
            // With a mode already stored, sign-in skips the choice page and lands on PIN setup.
            PresetSession(("UserChosenAppMode", "Manage"));
            Start();
            var (_, setup) = SignIn<PINSetupPage, PINSetupPageModel>();

            // Setting four digits moves the model into its confirming step by itself; no submit
            // command is run, and a matching ConfirmPIN ends set-up.
            setup.PIN = "2468";
            Assert.True(setup.isConfirmingPIN);
            setup.ConfirmPIN = "2468";

            // The Manage tabs open, and their first Dashboard load locks with the new PIN.
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
            // The tabbed container replaces the main page once the PIN is stored.
            var tabs = Assert.IsType<RLTabbedNavigationContainer>(Application.Current.MainPage);
            Assert.Equal("2468", Session.GetValueByKey("UserManagementPIN"));
            // Session values are strings, so the flag is compared as "False".
            Assert.Equal("False", Session.GetValueByKey("AppLockingDisabled"));

            // In the same start, the tabs of this new main page load as they are shown.
            foreach (var digit in "2468")
            {
                // Each digit goes in as its own command with a one-character string, as a keypad
                // tap would.
                splash.OnNumberClicked.Execute(digit.ToString());
            }
            WaitForDashboardLoaded();
            // Index 2 is the More tab, the third of Home, Devices, More.
            tabs.CurrentPage = tabs.Children[2];
            var (_, menu) = WaitForPage<MenuPage, MenuPageModel>();
            // The menu loads only once its tab is shown, so the test waits for Loaded and the
            // Settings item.
            WaitFor(() => menu.Loaded && menu.AppMenuItems.Any(item => item.Id == "Settings"), "the More menu");
        }

        [Fact]
        public void Job06_ProtectRegistersThisPhonesWifiMacForADeviceKey()
        {
            // The test needs a real interface on the host with a non-zero six-byte MAC, and its
            // assert message says so when there is none.
            var wifi = MachineInterfaceWithMac();
            Assert.True(wifi != null, "this machine has no network interface with a MAC");
            // Formats the bytes as uppercase two-digit hex joined by colons, e.g. 3C 22 FB 10 00
            // 01 gives "3C:22:FB:10:00:01"; the comparison below ignores case.
            var mac = string.Join(":", wifi.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            Grant("ALLOW_EVERYWHERE_APP");
            // The app's network-interface lookup is pointed at this host interface only while the
            // body runs.
            WithWifiInterface(wifi.Name, () =>
            {
                Start();
                var (_, choice) = SignIn<ChoicePage, ChoicePageModel>();
                WaitFor(() => choice.AllowProtect, "the Protect entitlement");
                choice.ProtectIsEnabled = true;
                // The answer is queued before submitting so the VPN consent dialog that follows
                // takes "Allow".
                Answer("Allow");
                choice.OnChoiceSubmitted.Execute(null);

                WaitFor(() => !string.IsNullOrEmpty(Session.GetValueByKey("DeviceAPIKey")), "the device key");
                DeviceKeyRecord issued;
                lock (Data.Gate)
                {
                    // Single also proves that exactly one device key was issued.
                    issued = Data.DeviceKeys.Single();
                }
                Assert.Equal(mac, issued.Mac, StringComparer.OrdinalIgnoreCase);
                Assert.Equal(issued.Key, Session.GetValueByKey("DeviceAPIKey"));
                Assert.Equal("Protect", Session.GetValueByKey("UserChosenAppMode"));
                // Protect mode keeps the device key and leaves no user key in the session.
                Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserAPIKey")));
                // Protect mode without a PIN asks for one next; the VPN started after the consent.
                WaitForPage<PINSetupPage, PINSetupPageModel>();
                // Lets pending looper work finish before the tunnel state is read.
                Android.OS.Looper.WaitForIdle();
                Assert.True(Rltun.NativeTunnel.IsRunning);
                // The VPN flag is stored as the string "True".
                Assert.Equal("True", Session.GetValueByKey("VPNStatus"));
            });
        }

        [Fact]
        public void Job07_iOSPickingThisPhoneFromTheDeviceListRegistersIt()
        {
            // Switching the platform makes choosing Protect open the iOS set-up wizard rather than
            // the Android registration path.
            Xamarin.Forms.Forms.RuntimePlatform = "iOS";
            var wizard = StartProtectSetUpOnIOS();

            // Yes leads to the device list; No leads to the page for a typed address, as in
            // iOSTypedWifiAddressRegistersThisPhone.
            wizard.OnYes.Execute(null);
            var (page, list) = WaitForPage<iOSDeviceSetupPage, iOSDeviceSetupPageModel>();
            WaitFor(() => list.Groups.Count > 0, "the groups");
            // Finds the row showing the seed phone's name and taps it.
            Tap(Descendants(page).OfType<DeviceListControl>().Single(), PhoneName());
            Assert.True(list.DeviceIsSelected);
            // Picking a row fills MAC from that device's record.
            Assert.Equal("3C:22:FB:10:00:01", list.MAC);

            list.OnEnterMAC.Execute(null);

            WaitFor(() => !string.IsNullOrEmpty(Session.GetValueByKey("DeviceAPIKey")), "the device key");
            // The single issued key must belong to the seed phone device and match the session's
            // device key.
            lock (Data.Gate)
            {
                var issued = Data.DeviceKeys.Single();
                Assert.Equal("dev-phone", issued.DeviceId);
                Assert.Equal(issued.Key, Session.GetValueByKey("DeviceAPIKey"));
            }
            // The set-up modal closes and routing goes on to the PIN, as on Android.
            WaitForPage<PINSetupPage, PINSetupPageModel>();
        }

        [Fact]
        public void Job08_FirstDashboardLoadUnlocksWithThePin()
        {
            // A signed-in session with a stored PIN makes Start go straight to the lock screen.
            PresetSession(("UserAPIKey", AppFixture.UserKey), ("UserChosenAppMode", "Manage"), ("UserManagementPIN", "1234"));
            var activity = Start();
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();

            // The phone's back button does not leave the lock screen.
            activity.OnBackPressed();
            // Runs queued UI work so that Shown reflects the back press.
            Xamarin.Forms.Forms.RunPending();
            Assert.IsType<SplashScreenPage>(Shown);
            foreach (var digit in "1234")
            {
                splash.OnNumberClicked.Execute(digit.ToString());
            }

            WaitForDashboardLoaded();
            // Unlocking writes a SplashScreenLockout entry to the Barrel cache that has not yet
            // expired.
            Assert.True(Barrel.Current.Exists("SplashScreenLockout"));
            Assert.False(Barrel.Current.IsExpired("SplashScreenLockout"));
        }

        [Fact]
        public void Job09_ForgotPinSignsInAgainAndSetsANewPin()
        {
            PresetSession(("UserAPIKey", AppFixture.UserKey), ("UserChosenAppMode", "Manage"), ("UserManagementPIN", "1234"));
            Start();
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();

            // Opens the reset page from the lock screen.
            splash.onPINResetClicked.Execute(null);
            var (_, reset) = WaitForPage<PINResetPage, PINResetPageModel>();
            reset.Email = AppFixture.Email;
            reset.Password = AppFixture.Password;
            // Correct credentials clear the stored PIN and send the user to PIN setup.
            reset.OnSubmitButtonPressed.Execute(null);

            var (_, setup) = WaitForPage<PINSetupPage, PINSetupPageModel>();
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserManagementPIN")));
            setup.PIN = "5678";
            setup.ConfirmPIN = "5678";

            // After the new PIN the lock screen returns, and the test keeps using the splash model
            // it got before the reset.
            WaitFor(() => Shown is SplashScreenPage, "the lock screen again");
            Assert.Equal("5678", Session.GetValueByKey("UserManagementPIN"));
            foreach (var digit in "5678")
            {
                splash.OnNumberClicked.Execute(digit.ToString());
            }
            WaitForDashboardLoaded();
        }

        [Fact]
        public void Job10_LogoutOnTheMoreTabWipesTheSessionAndShowsTheEmailPage()
        {
            // Starts with a signed-in session and waits for the Dashboard before opening the More
            // tab.
            StartSignedIn();
            WaitForDashboardLoaded();
            var tabs = (RLTabbedNavigationContainer)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children[2];
            var (_, menu) = WaitForPage<MenuPage, MenuPageModel>();
            // A planted cookie lets the test check that logout empties the cookie store.
            Android.Webkit.CookieManager.Instance.Cookies["http://portal.test/"] = "session=alex";

            // The menu command takes the item's id.
            menu.MenuItemSelectedCommand.Execute("Logout");

            WaitFor(() => Shown is IngressEmailPage, "the email page");
            // Logout clears the cookies and the user key, mode and PIN session keys.
            Assert.Empty(Android.Webkit.CookieManager.Instance.Cookies);
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserAPIKey")));
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserChosenAppMode")));
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserManagementPIN")));
        }

        [Fact]
        public void SignInIsRefusedForAWrongPasswordOrAnUnknownEmail()
        {
            Start();
            var (_, email) = WaitForPage<IngressEmailPage, IngressEmailPageModel>();
            // An empty email is looked up and refused with the Email Not Found alert, and the page
            // stays.
            email.Email = "";
            email.OnEmailSubmitted.Execute(null);
            WaitFor(() => Dialogs.Any(d => d.Contains("Email Not Found")), "the unknown-email alert");
            Assert.IsType<IngressEmailPage>(Shown);

            email.Email = AppFixture.Email;
            email.OnEmailSubmitted.Execute(null);
            var (_, password) = WaitForPage<IngressPasswordPage, IngressPasswordPageModel>();
            // A wrong password shows Login Failed, stores no user key and stays on the password
            // page.
            password.Password = "not-the-password";
            password.OnPasswordSubmitted.Execute(null);

            WaitFor(() => Dialogs.Any(d => d.Contains("Login Failed")), "the login-failed alert");
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserAPIKey")));
            Assert.IsType<IngressPasswordPage>(Shown);
        }

        [Fact]
        public void PairingRefusesShortUnknownAndTakenCodesAndCancelLogsOut()
        {
            // With the seed account unpaired, sign-in ends on the pairing page.
            lock (Data.Gate)
            {
                Data.Account("acct-1001").RouterId = null;
            }
            Start();
            var (page, pair) = SignIn<PairHardwarePage, PairHardwarePageModel>();

            // Eleven characters, shorter than PairingCode; the test expects the invalid-code
            // alert.
            pair.PairingCode = "48291573604";
            pair.OnPCSubmitted.Execute(null);
            // The count tells this alert apart from the identical one that the next case raises.
            WaitFor(() => Dialogs.Count(d => d.Contains("Invalid pairing code.")) == 1, "the short-code alert");

            // A code of full length that the fake cloud does not know also raises the invalid-code
            // alert, and SubmittedPC stays false.
            pair.PairingCode = "111111111111111";
            pair.OnPCSubmitted.Execute(null);
            WaitFor(() => Dialogs.Count(d => d.Contains("Invalid pairing code.")) == 2, "the unknown-code alert");
            Assert.False(pair.SubmittedPC);

            lock (Data.Gate)
            {
                // A second account holding rtr-1 makes the valid code count as taken.
                Data.Accounts.Add(new AccountRecord { Id = "acct-2002", RouterId = "rtr-1" });
            }
            pair.PairingCode = PairingCode;
            pair.OnPCSubmitted.Execute(null);
            WaitFor(() => Dialogs.Any(d => d.Contains("already paired to another account")), "the taken-code alert");
            // The refused code leaves the seed account unpaired.
            Assert.Null(Data.Account("acct-1001").RouterId);
            // After a refusal the Pair button is enabled again for another try.
            WaitFor(() => page.FindByName<Button>("pairWithPCButton").IsEnabled, "the Pair button enabled again");

            // Cancelling pairing ends the session: the email page returns and the user key is
            // gone.
            pair.OnCancelPairing.Execute(null);
            WaitFor(() => Shown is IngressEmailPage, "the email page");
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserAPIKey")));
        }

        /// <summary>
        /// Issue 29: a pairing page whose user did not load ends the session on submit, without a crash.
        /// </summary>
        [Fact]
        public void PairingAfterAFailedUserLoadLogsOut()
        {
            StartSignedIn();
            var (_, dashboard) = WaitForPage<DashboardPage, DashboardPageModel>();
            WaitFor(() => dashboard.PageIsLoaded, "the dashboard loaded");
            // Removing the cached User makes the pairing page load it from the cloud.
            Session.RemoveFromCache("User");
            // While the disposable from CloudUnreachable is held, the cloud calls fail, so pushing
            // the pairing page ends in the User Load Failed alert.
            using (CloudUnreachable())
            {
                dashboard.CoreMethods.PushPageModel<PairHardwarePageModel>();
                WaitFor(() => Dialogs.Any(d => d.Contains("User Load Failed")), "the user-load alert");
            }
            // The push returns no model, so it is taken from the shown page's binding context.
            var pair = (PairHardwarePageModel)Shown.BindingContext;
            pair.PairingCode = PairingCode;
            // Submitting with no loaded user shows the could-not-pair alert and returns to the
            // email page.
            pair.OnPCSubmitted.Execute(null);

            WaitFor(() => Shown is IngressEmailPage, "the email page");
            Assert.Contains(Dialogs, d => d.Contains("We could not pair hardware"));
        }

        [Fact]
        public void ChoiceNeedsOneModeAndOffersProtectOnlyWhenEntitled()
        {
            Start();
            var (page, choice) = SignIn<ChoicePage, ChoicePageModel>();
            // Init ends with the entitlement check; nothing outside shows when it is done.
            System.Threading.Thread.Sleep(500);
            // Without a grant, Protect is not offered: an upgrade label is visible and at least
            // one switch is disabled.
            Assert.False(choice.AllowProtect);
            Assert.Contains(Descendants(page).OfType<Label>(), l => l.IsVisible && l.Text != null && l.Text.StartsWith("Upgrade to Plus"));
            Assert.Contains(Descendants(page).OfType<Switch>(), s => !s.IsEnabled);

            // Submitting with no mode chosen is refused, and no mode is stored.
            choice.OnChoiceSubmitted.Execute(null);
            WaitFor(() => Dialogs.Any(d => d.Contains("You must choose at least one.")), "the choose-one alert");
            Assert.IsType<ChoicePage>(Shown);
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserChosenAppMode")));
        }

        [Fact]
        public void PinSetupRefusesAShortPinAndAMismatch()
        {
            PresetSession(("UserChosenAppMode", "Manage"));
            Start();
            var (_, setup) = SignIn<PINSetupPage, PINSetupPageModel>();

            // Two digits followed by an explicit submit are refused with a toast and keep the
            // first step.
            setup.PIN = "12";
            setup.OnPINSubmitted.Execute(null);
            WaitFor(() => Dialogs.Any(d => d.Contains("Please Enter a four digit numerical PIN.")), "the short-PIN toast");
            Assert.False(setup.isConfirmingPIN);

            setup.PIN = "1234";
            Assert.True(setup.isConfirmingPIN);
            // A mismatch resets to the first step: confirming is false, PIN is cleared to "" and
            // nothing is stored.
            setup.ConfirmPIN = "4321";
            WaitFor(() => Dialogs.Any(d => d.Contains("The PINs did not match.")), "the mismatch toast");
            Assert.False(setup.isConfirmingPIN);
            Assert.Equal("", setup.PIN);
            Assert.True(string.IsNullOrEmpty(Session.GetValueByKey("UserManagementPIN")));
            Assert.IsType<PINSetupPage>(Shown);
        }

        /// <summary>
        /// Issue 29: shown again while confirming, the page leaves the focus on the confirm entry.
        /// </summary>
        [Fact]
        public void PinSetupShownAgainWhileConfirmingKeepsTheConfirmEntryFocused()
        {
            PresetSession(("UserChosenAppMode", "Manage"));
            Start();
            var (page, setup) = SignIn<PINSetupPage, PINSetupPageModel>();
            setup.PIN = "1234";
            // Entering the confirm step moves the focus to the entry named ConfirmEntry.
            Assert.True(page.FindByName<Entry>("ConfirmEntry").IsFocused);

            // Losing network access shows the no-internet modal, and restoring it brings the PIN
            // page back.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            WaitFor(() => Shown is BrivoNex.Pages.Manage.Modals.NoInternetModalPage, "the no-internet modal");
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            WaitFor(() => Shown == page, "the PIN page again");
            // Runs queued UI work before the focus is checked, since focus may be set after the
            // page reappears.
            Xamarin.Forms.Forms.RunPending();
            Assert.True(page.FindByName<Entry>("ConfirmEntry").IsFocused);
        }

        [Fact]
        public void iOSTypedWifiAddressRegistersThisPhone()
        {
            Xamarin.Forms.Forms.RuntimePlatform = "iOS";
            var wizard = StartProtectSetUpOnIOS();

            wizard.OnNo.Execute(null);
            var (_, settings) = WaitForPage<iOSDeviceSetupSettingsPage, iOSDeviceSetupSettingsPageModel>();
            // The address is typed in lowercase, and the test still expects a key for dev-phone.
            settings.MAC = "3c:22:fb:10:00:01";
            settings.OnEnterMAC.Execute(null);

            WaitFor(() => !string.IsNullOrEmpty(Session.GetValueByKey("DeviceAPIKey")), "the device key");
            lock (Data.Gate)
            {
                Assert.Equal("dev-phone", Data.DeviceKeys.Single().DeviceId);
            }
            WaitForPage<PINSetupPage, PINSetupPageModel>();
        }

        /// <summary>
        /// With a 30-second window, a pause of about 20 ms does not lock; with 0 seconds, resuming
        /// locks.
        /// </summary>
        [Theory]
        [InlineData("30", false)]
        [InlineData("0", true)]
        public void ResumeLocksOnlyOnceTheLockWindowHasPassedAndThePinUnlocks(string seconds, bool locks)
        {
            var activity = StartSignedIn();
            WaitForDashboardLoaded();
            // Locking is switched on explicitly so that only the window decides.
            Session.SetStringValueByKey("AppLockingDisabled", "False");
            // The window override is removed in finally so that it does not carry into later
            // tests.
            BrivoNex.Helpers.Environment.variables["SecondsBeforeAppLocks"] = seconds;
            try
            {
                // Pausing and resuming about 20 ms later makes the elapsed time exceed 0 seconds
                // but stay far below 30.
                activity.PerformPause();
                System.Threading.Thread.Sleep(20);
                activity.PerformResume();
            }
            finally
            {
                BrivoNex.Helpers.Environment.variables.Remove("SecondsBeforeAppLocks");
            }

            if (locks)
            {
                var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
                // Unlocks with 1234, the PIN this test expects StartSignedIn to have stored.
                foreach (var digit in "1234")
                {
                    splash.OnNumberClicked.Execute(digit.ToString());
                }
                WaitFor(() => Shown is DashboardPage, "the dashboard");
                Assert.False(Barrel.Current.IsExpired("SplashScreenLockout"));
            }
            else
            {
                // Resume decides at once: a lock would already be flagged and pushed.
                Assert.False(FreshMvvm.FreshIOC.Container.Resolve<BrivoNex.Helpers.IAuthHelper>().IsSplashScreenShowing);
                Assert.IsType<DashboardPage>(Shown);
            }
        }

        [Fact]
        public void UnlockRefusesAWrongPinAndAcceptsAFingerprint()
        {
            PresetSession(("UserAPIKey", AppFixture.UserKey), ("UserChosenAppMode", "Manage"), ("UserManagementPIN", "1234"));
            Start();
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
            // No sensor: the automatic fingerprint attempt fails and the PIN is asked for.
            WaitFor(() => Dialogs.Any(d => d.Contains("Enter your BrivoNex PIN.")), "the enter-PIN toast");

            // A wrong PIN shows a toast and keeps the lock screen.
            foreach (var digit in "9999")
            {
                splash.OnNumberClicked.Execute(digit.ToString());
            }
            WaitFor(() => Dialogs.Any(d => d.Contains("PIN is incorrect")), "the wrong-PIN toast");
            Assert.IsType<SplashScreenPage>(Shown);

            // The fake sensor answers with success; finally turns the sensor off again so that
            // later tests see none.
            CrossFingerprint.SensorAvailable = true;
            CrossFingerprint.Answer = FingerprintAuthenticationResultStatus.Succeeded;
            try
            {
                splash.onFingerprintClicked.Execute(null);
                WaitForDashboardLoaded();
            }
            finally
            {
                CrossFingerprint.SensorAvailable = false;
            }
        }

        [Fact]
        public void PinResetWithAWrongPasswordKeepsThePin()
        {
            PresetSession(("UserAPIKey", AppFixture.UserKey), ("UserChosenAppMode", "Manage"), ("UserManagementPIN", "1234"));
            Start();
            var (_, splash) = WaitForPage<SplashScreenPage, SplashScreenPageModel>();
            splash.onPINResetClicked.Execute(null);
            var (_, reset) = WaitForPage<PINResetPage, PINResetPageModel>();
            reset.Email = AppFixture.Email;
            // A wrong password at reset shows Login Failed, keeps the old PIN and stays on the
            // reset page.
            reset.Password = "wrong";
            reset.OnSubmitButtonPressed.Execute(null);

            WaitFor(() => Dialogs.Any(d => d.Contains("Login Failed")), "the login-failed alert");
            Assert.Equal("1234", Session.GetValueByKey("UserManagementPIN"));
            Assert.IsType<PINResetPage>(Shown);
        }

        /// <summary>
        /// Signs the seed household in through the email and password pages, then waits for the
        /// page that set-up shows next.
        /// </summary>
        static (TPage Page, TModel Model) SignIn<TPage, TModel>() where TPage : Page where TModel : FreshMvvm.FreshBasePageModel
        {
            // Uses the fixture's seed email and password; the type parameters pick the page to
            // wait for after sign-in.
            var (_, email) = WaitForPage<IngressEmailPage, IngressEmailPageModel>();
            email.Email = AppFixture.Email;
            email.OnEmailSubmitted.Execute(null);
            var (_, password) = WaitForPage<IngressPasswordPage, IngressPasswordPageModel>();
            password.Password = AppFixture.Password;
            password.OnPasswordSubmitted.Execute(null);
            return WaitForPage<TPage, TModel>();
        }

        /// <summary>
        /// Signs in, chooses Protect and allows the VPN: on iOS this opens the set-up wizard.
        /// </summary>
        iOSDeviceSetupWizardPageModel StartProtectSetUpOnIOS()
        {
            // The same steps as Job06 up to submitting; with the platform set to iOS, they end on
            // the wizard.
            Grant("ALLOW_EVERYWHERE_APP");
            Start();
            var (_, choice) = SignIn<ChoicePage, ChoicePageModel>();
            WaitFor(() => choice.AllowProtect, "the Protect entitlement");
            choice.ProtectIsEnabled = true;
            Answer("Allow");
            choice.OnChoiceSubmitted.Execute(null);
            return WaitForPage<iOSDeviceSetupWizardPage, iOSDeviceSetupWizardPageModel>().Model;
        }

        string PhoneName()
        {
            // Read under Data.Gate like all other reads of the shared data.
            lock (Data.Gate)
            {
                return Data.Device("dev-phone").Name;
            }
        }

        /// <summary>
        /// Waits until the Dashboard is shown and has loaded (its loading writes the session).
        /// </summary>
        static void WaitForDashboardLoaded()
        {
            var (_, dashboard) = WaitForPage<DashboardPage, DashboardPageModel>();
            WaitFor(() => dashboard.PageIsLoaded, "the dashboard loaded");
        }

        static void PresetSession(params (string Key, string Value)[] values)
        {
            // Registers the app's services first, then writes each key and saves, so the values
            // are in place before Start reads them.
            App.SetupIOC(false);
            foreach (var (key, value) in values)
            {
                Session.SetStringValueByKey(key, value);
            }
            Session.SaveSession();
        }

        static void Answer(string text)
        {
            // Queued texts are taken in order by the dialogs that follow; the queue is changed
            // under its own lock.
            lock (Acr.UserDialogs.UserDialogs.Answers)
            {
                Acr.UserDialogs.UserDialogs.Answers.Enqueue(text);
            }
        }

        static void WithWifiInterface(string name, Action body)
        {
            // The old value, which may be null, is put back in finally even if the body throws.
            var old = System.Environment.GetEnvironmentVariable(Java.Net.NetworkInterface.WifiSetting);
            System.Environment.SetEnvironmentVariable(Java.Net.NetworkInterface.WifiSetting, name);
            try
            {
                body();
            }
            finally
            {
                System.Environment.SetEnvironmentVariable(Java.Net.NetworkInterface.WifiSetting, old);
            }
        }

        static System.Net.NetworkInformation.NetworkInterface MachineInterfaceWithMac()
        {
            // Returns the first interface whose address is six bytes with at least one non-zero
            // byte, or null when none qualifies.
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(i => i.GetPhysicalAddress().GetAddressBytes() is var a && a.Length == 6 && a.Any(b => b != 0));
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element root)
        {
            // A TableView's rows are walked through its sections' ViewCells and their views; any
            // other element gives its logical children, copied to a list.
            var children = root is TableView table
                ? table.Root.SelectMany(section => section).OfType<ViewCell>().Select(cell => (Element)cell.View)
                : ((IElementController)root).LogicalChildren.ToList();
            // Depth-first: each child is yielded before everything below it.
            foreach (var child in children)
            {
                yield return child;
                foreach (var below in Descendants(child))
                {
                    yield return below;
                }
            }
        }

        /// <summary>
        /// Taps the row of the device list that shows this device name.
        /// </summary>
        static void Tap(DeviceListControl list, string deviceName)
        {
            // The predicate assigns row as it runs, so once WaitFor succeeds, row holds the
            // matching row.
            StackLayout row = null;
            WaitFor(() => (row = Descendants(list).OfType<StackLayout>()
                .First(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.CommandParameter is DisplayedDevice)
                    && s.Children.OfType<Label>().Any(l => l.Text == deviceName))) != null, "the row of " + deviceName);
            // Runs the recognizer's command with its own parameter, as a real tap would.
            var tap = row.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
            tap.Command.Execute(tap.CommandParameter);
        }

    }
}
