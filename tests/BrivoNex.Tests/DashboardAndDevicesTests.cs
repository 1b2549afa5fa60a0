using System;
using System.Collections.Generic;
using System.Linq;
using BrivoNex.Navigation;
using BrivoNex.PageModels.Manage;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Pages.Manage;
using BrivoNex.Pages.Manage.Modals;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BrivoNex.Tests
{
    /// <summary>
    /// Jobs 11-14 (the Home tab) and 17-24 (devices), with their rules and error paths.
    /// </summary>
    public class DashboardAndDevicesTests : AppTest
    {
        // The seed's connected devices that are shown (the printer is offline and hidden, the TV offline).
        static readonly string[] Connected = { "Alex's Phone", "Leo's Console", "Mia's Tablet", "Sam's Laptop", "Visitor's Phone" };

        /// <summary>
        /// The base constructor stops the previous app, reloads the seed data and resets the app's
        /// statics, so no test sees another's changes.
        /// </summary>
        public DashboardAndDevicesTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Job11_DashboardShowsRouterDevicesGroupsSpeedAndUsage()
        {
            // Without this entitlement the bandwidth card stays hidden (see the theory below), so
            // "Network Activity (Mbps)" would be missing from the texts.
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            var (page, model) = OpenDashboard();

            var texts = VisibleTexts(page);
            // The seed's router is connected, so the status is good; the count of 5 matches the
            // Connected names and is also checked as a visible label.
            Assert.True(model.NetworkStatusIsGood);
            Assert.Equal(5, model.NumberOfConnectedDevices);
            Assert.Contains("5", texts);
            // Compares group names in list order, taking the first label of each row view, so the
            // display order is part of the check.
            Assert.Equal(new[] { "Guest", "Parents", "Kids", "Living Room" }, page.FindByName<SfListView>("HomeGroupsListView").ItemViews.Select(v => Tree(v).OfType<Label>().First().Text));
            // The model's order is not checked: names are sorted to match Connected, which is
            // written in alphabetical order.
            Assert.Equal(Connected, model.DisplayedDevices.Select(d => d.Data.Name).OrderBy(n => n));
            Assert.Contains("internet paused manually", texts);
            // The third argument is the number of decimals both values are rounded to before they
            // are compared.
            Assert.Equal(98.4, model.Download.ActualSpeed, 1);
            Assert.Equal(100, model.Download.SpeedPaidFor, 1);
            Assert.Equal(19.68, model.Upload.ActualSpeed, 2);
            Assert.Equal(20, model.Upload.SpeedPaidFor, 1);
            Assert.Contains("Network Activity (Mbps)", texts);
            Assert.Equal("Low", model.NetworkUsageBadgeText);
            // This prompt appears only when expected speeds are missing, as the usage-badge theory
            // shows.
            Assert.DoesNotContain("Customize Network Information", texts);
            Assert.Empty(Dialogs);
        }


        [Fact]
        public void Dashboard_FailedLoadsShowTheirErrorAndTheSpinnerGoes()
        {
            var (_, model) = OpenDashboard();
            using (CloudUnreachable())
            {
                // The user and the account come from the cache; the bandwidth request fails.
                ReshowDashboard(model);
                // Dialog kinds are compared exactly as recorded: these load alerts record "alert"
                // in lower case, while the device page's alerts record "Alert".
                Assert.Contains("alert: Failed to get information about your account.: Error 7600", Dialogs);

                // A phone whose cache was cleared: the user cannot be loaded either.
                MonkeyCache.FileStore.Barrel.Current.EmptyAll();
                // With the cache emptied and the network down, the user load also fails, and it
                // raises its own alert.
                ReshowDashboard(model);
                Assert.Contains("alert: User Load Failed: Error", Dialogs);
            }
        }

        [Fact]
        public void DeviceList_KeepsItsRowsWhenShowHiddenOrIsGroupedIsSetLater()
        {
            // Single() fails the test if the dashboard holds no devices grid, or more than one.
            var grid = Tree(OpenDashboard().Page).OfType<BrivoNex.Controls.DevicesGridControl>().Single();

            // Both properties are strings, and they are set after the grid already has its rows.
            grid.ShowHidden = "true";
            grid.IsGrouped = "false";

            // Only labels that match a connected name are kept, so other labels in the grid don't
            // affect the result.
            Assert.Equal(Connected, Tree(grid).OfType<Label>().Select(l => l.Text).Where(Connected.Contains).OrderBy(n => n));
        }

        [Fact]
        public void Job12_UsageBadgeFollowsTheTimedBandwidthRefresh()
        {
            var (page, model) = OpenDashboard();
            // The seed gives 42 chart points; the last one is checked to three decimals.
            Assert.Equal(42, model.BandwidthHistoryData.Count);
            Assert.Equal(7.624, model.BandwidthHistoryData.Last().AmountConsumed, 3);
            Assert.Equal("Low", model.NetworkUsageBadgeText);

            lock (Data.Gate)
            {
                Data.Bandwidth.Single(r => r.DeviceId == "dev-laptop").Download = 13000000;
            }
            // The chart's timer asks for a refresh every sixteenth tick: jump to the last tick.
            typeof(DashboardPage).GetField("_ticks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, 15);

            // The badge changes only after the timer's refresh reloads the bandwidth, so this
            // waits rather than asserting at once.
            WaitFor(() => model.NetworkUsageBadgeText == "High", "the High badge");
            // The timer keeps ticking after the refresh, sliding the time axis to now.
            var axis = page.FindByName<Syncfusion.SfChart.XForms.DateTimeAxis>("dateTimeUsageAxis");
            // The window must end within the last 16 seconds and start more than 9 minutes ago,
            // which means the axis moved to the present.
            WaitFor(() => axis.Maximum > DateTime.Now.AddSeconds(-16) && axis.Minimum < DateTime.Now.AddMinutes(-9), "the time axis to slide");
            Assert.Equal((Color)Application.Current.Resources["ErrorColor"], model.NetworkUsageBadgeColor);
            // The raised laptop rate lifts the newest point far above the seed's 7.624.
            Assert.True(model.BandwidthHistoryData.Last().AmountConsumed > 100);
        }

        [Fact]
        public void Job13_BandwidthMonitoringTurnsOnFromTheDashboardAndOffInNetworkSettings()
        {
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            // Writes false to the router's monitoring setting before the app loads it, so the
            // dashboard offers the enable button instead of the chart.
            Monitoring(false);
            var (page, model) = OpenDashboard();
            Assert.True(model.ShowBandwidthEnableButton);
            Assert.False(model.ShowBandwidthChart);
            Assert.Contains("Enable Bandwidth Monitoring", VisibleTexts(page));

            // The command sends the change to the router; the chart appears only after that, hence
            // the wait.
            model.OnEnableBandwidthClicked.Execute(null);
            WaitFor(() => model.ShowBandwidthChart, "the bandwidth chart");
            Assert.True(Monitoring());
            Assert.DoesNotContain("Enable Bandwidth Monitoring", VisibleTexts(page));

            model.OnOpenSpeedTestSettingsClicked.Execute(null);
            var (_, settings) = WaitForPage<SpeedTestSettingsPage, SpeedTestSettingsPageModel>();
            // Waits until the settings page model reports the hardware as capable, the state in
            // which the monitoring switch applies, before reading or setting it.
            WaitFor(() => settings.HardwareIsCapable, "the monitoring switch");
            Assert.True(settings.AllowBandwidthMonitoring);
            // Setting the bound property does what flipping the switch does; the router update
            // runs asynchronously, so the next line waits for it.
            settings.AllowBandwidthMonitoring = false;
            WaitFor(() => !Monitoring(), "monitoring off on the router");
        }

        [Fact]
        public void Job14_ConnectedNowOpensTheDevicesTabOnTheConnectedFilter()
        {
            var (_, dashboard) = OpenDashboard();

            // Runs the command behind the "connected now" count.
            dashboard.OnConnectedDevicesClicked.Execute(null);

            var (page, model) = WaitForPage<AllDevicesPage, AllDevicesPageModel>();
            // Segment index 0 is the connected filter; 1 lists offline devices and 2 hidden ones,
            // as the next test shows.
            Assert.Equal(0, page.FindByName<SfSegmentedControl>("OnlineStatusButtons").SelectedIndex);
            // The filter index is set before the list loads, so this waits for the rows
            // themselves.
            WaitFor(() => model.PageIsLoaded && model.DisplayedDevices.Count > 0, "the device list");
            Assert.Equal(Connected, Names(model));
        }

        [Fact]
        public void Job17_DevicesTabFiltersByStatusAndGroup()
        {
            var (page, model) = OpenDevicesTab();
            Assert.Equal(Connected, Names(model));
            // Finds the console's row view by any label in it holding the device name.
            var console = page.FindByName<SfListView>("AllDevicesListView").ItemViews.Single(v => Tree(v).OfType<Label>().Any(l => l.Text == "Leo's Console"));
            Assert.Contains("internet paused manually", Tree(console).OfType<Label>().Select(l => l.Text));

            var segments = page.FindByName<SfSegmentedControl>("OnlineStatusButtons");
            // Index 1 shows offline devices that are not hidden: only the TV.
            segments.SelectedIndex = 1;
            Assert.Equal(new[] { "Living Room TV" }, Names(model));
            // Index 2 shows the hidden printer, even though it is offline.
            segments.SelectedIndex = 2;
            Assert.Equal(new[] { "Old Printer" }, Names(model));
            // Back to connected before picking a group, so the group filter below is checked
            // together with the connected filter.
            segments.SelectedIndex = 0;

            var groups = page.FindByName<SfListView>("AllDevicesGroupsListView");
            // Both Kids devices are connected, so both remain.
            groups.TapItem(model.Groups.Single(g => g.Group.Name == "Kids"));
            Assert.Equal(new[] { "Leo's Console", "Mia's Tablet" }, Names(model));
            // Clearing the selection removes the group filter and brings back every connected
            // device.
            groups.SelectedItem = null;
            Assert.Equal(Connected, Names(model));
        }


        [Fact]
        public void DevicesTab_UserLoadFailureAlertsAndTheSpinnerGoes()
        {
            OpenDashboard();
            using (CloudUnreachable())
            {
                // A phone whose cache was cleared, with the network down.
                MonkeyCache.FileStore.Barrel.Current.EmptyAll();
                var tabs = (RLTabbedNavigationContainer)Application.Current.MainPage;
                // Setting CurrentPage is how these tests switch tabs, so the Devices tab loads
                // with no network and no cache.
                tabs.CurrentPage = tabs.Children[1];
                var (_, model) = WaitForPage<AllDevicesPage, AllDevicesPageModel>();
                // PageIsLoaded turns true even after the failed load, which is how the spinner is
                // seen to go.
                WaitFor(() => model.PageIsLoaded, "the spinner to go");
                // The message part is empty: the line ends right after the title.
                Assert.Contains("alert: Groups were not loaded.: ", Dialogs);
            }
        }

        [Fact]
        public void Job18_DevicePageAndTechnicalDetailsShowTheDevice()
        {
            // This entitlement is what makes AllowDoNotTrack true; the test without it further
            // down sees the switch disabled.
            Grant("ALLOW_DO_NOT_TRACK");
            var (page, model) = OpenDevice("Alex's Phone");
            var texts = VisibleTexts(page);
            Assert.Contains("Alex's Phone", texts);
            Assert.Contains("Parents", texts);
            // Contains on an array matches whole strings, so "UnPause" does not satisfy "Pause";
            // the next line shows the device isn't paused.
            Assert.Contains("Pause", texts);
            Assert.DoesNotContain("UnPause", texts);
            Assert.True(model.DeviceTracksHistory);
            Assert.True(model.AllowDoNotTrack);

            model.OnDetailsTapped.Execute(null);
            var (details, detailsModel) = WaitForPage<DeviceDetailsModalPage, DeviceDetailsModalPageModel>();
            texts = VisibleTexts(details);
            Assert.Contains("alex-phone", texts);
            Assert.Contains("Acme Mobile", texts);
            Assert.Contains("3C:22:FB:10:00:01", texts);
            // The expected value is built from the server's Unix seconds, converted to local time
            // and formatted with the pattern's spaces around the slashes and after the colon, so
            // the model's formatting is checked exactly.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(Server("dev-phone").FirstSeen).LocalDateTime.ToString("MM / dd / yyyy h: mm tt"), detailsModel.FirstSeen);
            Assert.Contains(detailsModel.FirstSeen, texts);
            Assert.Contains(detailsModel.LastSeen, texts);
        }

        [Fact]
        public void Job19_RenameADevice()
        {
            // Opens the device from its dashboard row rather than from the Devices tab.
            var (page, model) = OpenDeviceFromDashboard("Alex's Phone");

            model.OnNameTapped.Execute(null);
            var (_, rename) = WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>();
            // The modal starts filled with the current name.
            Assert.Equal("Alex's Phone", rename.NewName);
            rename.NewName = "Alex's Work Phone";
            rename.OnSubmitButtonPressed.Execute(null);

            WaitFor(() => Server("dev-phone").Name == "Alex's Work Phone", "the new name on the server");
            // Waits both for the modal to close back to the device page and for that page to show
            // the new name.
            WaitFor(() => Shown == page && VisibleTexts(page).Contains("Alex's Work Phone"), "the new name on the device page");
            // The Devices tab reads the cached groups: they have the new name too.
            Assert.Contains("Alex's Work Phone", Names(OpenDevicesTab(false).Model));
        }


        [Fact]
        public void RenameDevice_ASecondTapBeforeTheModalClosesDoesNothing()
        {
            var (page, model) = OpenDevice("Alex's Phone");

            model.OnNameTapped.Execute(null);
            var (_, rename) = WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>();
            rename.NewName = "Alex's Work Phone";
            // The second submit comes before the modal has closed, and the cancel after it; the
            // single rename still has to reach the server and the page.
            rename.OnSubmitButtonPressed.Execute(null);
            rename.OnSubmitButtonPressed.Execute(null);
            rename.OnCancelButtonPressed.Execute(null);

            WaitFor(() => Server("dev-phone").Name == "Alex's Work Phone", "the new name on the server");
            WaitFor(() => Shown == page && VisibleTexts(page).Contains("Alex's Work Phone"), "the new name on the device page");
        }

        [Fact]
        public void Job20_MoveADeviceToAnotherGroup()
        {
            var (page, model) = OpenDevice("Alex's Phone");
            // Collects the managed thread id of each PropertyChanged raised on the device page
            // model.
            var threads = new List<int>();
            model.PropertyChanged += (_, e) => threads.Add(Environment.CurrentManagedThreadId);

            model.OnSelectGroupTapped.Execute(null);
            var (picker, _) = WaitForPage<GroupSelectModalPage, GroupSelectModalPageModel>();
            // The picker loads its groups asynchronously, so this waits until they are listed.
            WaitFor(() => Tree(picker).OfType<Label>().Any(l => l.Text == "Kids"), "the groups to choose from");
            // The label holds no recognizer; Tap searches the label's parent row for the first
            // one.
            Tap(Tree(picker).OfType<Label>().Single(l => l.Text == "Kids").Parent);

            WaitFor(() => Shown == page, "the device page again");
            WaitFor(() => Server("dev-phone").GroupId == "grp-kids" && VisibleTexts(page).Contains("Kids"), "the new group");
            // The page's bindings hear of the change on the main thread (the test's).
            Assert.All(threads, id => Assert.Equal(Environment.CurrentManagedThreadId, id));
        }

        [Fact]
        public void Job21_PauseAndUnpauseADevice()
        {
            var (page, model) = OpenDevice("Alex's Phone");

            // Pausing sets the device's Enabled flag to false on the server.
            model.OnPauseDeviceClicked.Execute(null);
            WaitFor(() => !Server("dev-phone").Enabled, "the pause on the server");
            WaitFor(() => VisibleTexts(page).Contains("UnPause"), "the UnPause button");
            // Exact-string matching means this checks that the plain "Pause" button is gone, even
            // though "UnPause" is shown.
            Assert.DoesNotContain("Pause", VisibleTexts(page));

            model.OnUnPauseDeviceClicked.Execute(null);
            WaitFor(() => Server("dev-phone").Enabled, "the unpause on the server");
            WaitFor(() => VisibleTexts(page).Contains("Pause"), "the Pause button");
            // A successful pause and unpause raise no dialog.
            Assert.Empty(Dialogs);
        }

        [Fact]
        public void Job22_HideADeviceThenUnhideItFromTheHiddenFilter()
        {
            // Uses a connected device, so that hiding it moves it out of the connected filter.
            var (page, model) = OpenDevice("Visitor's Phone");

            model.OnHideDeviceClicked.Execute(null);
            // Hiding sets the server's Show flag to false.
            WaitFor(() => !Server("dev-visitor").Show, "hidden on the server");
            WaitFor(() => VisibleTexts(page).Contains("Un-Hide Device"), "the Un-Hide button");

            // Pops back to the Devices tab, which reloads its list.
            model.CoreMethods.PopPageModel();
            var (devices, devicesModel) = WaitForPage<AllDevicesPage, AllDevicesPageModel>();
            WaitFor(() => devicesModel.PageIsLoaded, "the device list");
            // The hidden filter now lists the visitor's phone next to the printer, although the
            // phone is connected.
            devices.FindByName<SfSegmentedControl>("OnlineStatusButtons").SelectedIndex = 2;
            Assert.Equal(new[] { "Old Printer", "Visitor's Phone" }, Names(devicesModel));

            // Reopens the device from the hidden list, where the Un-Hide command applies.
            var (_, again) = OpenListedDevice(devices, "Visitor's Phone");
            again.OnUnHideDeviceClicked.Execute(null);
            WaitFor(() => Server("dev-visitor").Show, "shown again on the server");
        }

        [Fact]
        public void Job23_TurnHistoryTrackingOffForADevice()
        {
            Grant("ALLOW_DO_NOT_TRACK");
            var (page, model) = OpenDeviceFromDashboard("Sam's Laptop");
            // Single() also checks that the device page has exactly one switch, the
            // history-tracking one.
            var toggle = Tree(page).OfType<Switch>().Single();
            Assert.True(toggle.IsEnabled);
            Assert.True(toggle.IsToggled);

            // Setting IsToggled does what a user's flip does and sends the do-not-track change.
            toggle.IsToggled = false;

            WaitFor(() => Server("dev-laptop").DoNotTrack, "do-not-track on the server");
            WaitFor(() => !model.DeviceTracksHistory && !toggle.IsToggled, "the switch off");
            // Passing false reuses the running app: it only switches to the Devices tab, and the
            // reopened page must read the new state.
            var (again, _) = OpenListedDevice(OpenDevicesTab(false).Page, "Sam's Laptop");
            Assert.False(Tree(again).OfType<Switch>().Single().IsToggled);
        }

        [Fact]
        public void Job24_LimitsOpenThePortalSignedInOnTheDevicesGroup()
        {
            // Mia's Tablet is in the Kids group, whose id the limits URL must carry.
            var (_, model) = OpenDevice("Mia's Tablet");

            model.OnLimitsTapped.Execute(null);

            var (browser, browserModel) = WaitForPage<BrowserPage, BrowserPageModel>();
            var web = browser.FindByName<FormsWebView>("WebContent");
            var portal = Fixture.Server.Address;
            // The browser first loads the portal's sign-in page, then the limits page.
            WaitFor(() => web.LoadedSources.Count == 2, "the portal and the limits page");
            // The limits URL carries hn=true and the device's group id, grp-kids.
            Assert.Equal(new[] { portal + "/auth", portal + "/user/limits?hn=true&groupId=grp-kids" }, web.LoadedSources);
            // Exactly one script is injected, and it holds the user key as a quoted string.
            Assert.Contains("\"" + AppFixture.UserKey + "\"", Assert.Single(web.InjectedScripts));
            Assert.True(browserModel.ShowPage);
            Assert.False(browserModel.ShowAnimation);
        }

        [Theory]
        [InlineData("no bandwidth capability")]
        [InlineData("summary not entitled")]
        [InlineData("router offline")]
        public void Dashboard_BandwidthCardNeedsCapabilityAndEntitlement_StatusFollowsTheRouter(string change)
        {
            // Only the "summary not entitled" case goes without the bandwidth summary entitlement.
            if (change != "summary not entitled")
            {
                Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            }
            lock (Data.Gate)
            {
                if (change == "no bandwidth capability")
                {
                    // Removing "bandwidth" from the router's capabilities hides the card even with
                    // the entitlement.
                    Data.Routers.Single().Capabilities.Remove("bandwidth");
                }
                else if (change == "router offline")
                {
                    // A disconnected router keeps its capability, so here the card stays and only
                    // the status turns bad.
                    Data.Routers.Single().Connected = false;
                }
            }

            var (page, model) = OpenDashboard();

            // Only the offline-router case has both capability and entitlement, so only that case
            // shows the chart.
            bool cardShown = change == "router offline";
            Assert.Equal(cardShown, model.ShowBandwidthChart);
            // The enable button is hidden in all three cases.
            Assert.False(model.ShowBandwidthEnableButton);
            Assert.Equal(cardShown, VisibleTexts(page).Contains("Network Activity (Mbps)"));
            Assert.Equal(change != "router offline", model.NetworkStatusIsGood);
            Assert.Equal(change == "router offline", model.NetworkStatusIsBad);
            // The connected-device count comes from device data and is the same in all three
            // cases.
            Assert.Equal(5, model.NumberOfConnectedDevices);
        }

        [Theory]
        [InlineData(6000000L, "Medium", "CautionColor", false)]
        [InlineData(20000000L, "Low", "SuccessColor", true)]
        public void Dashboard_UsageBadgeRatesTheLatestPointAgainstTheExpectedSpeeds(long laptopDownload, string badge, string color, bool noExpectations)
        {
            // Both rows change the laptop's rate; the second also clears the expected download
            // speed.
            lock (Data.Gate)
            {
                if (noExpectations)
                {
                    // Without expected speeds nothing is rated, even at a rate that would be High.
                    Data.Accounts.Single().PerftestSettings.Expectations.Download = null;
                }
                // 6,000,000 rates Medium against the seed's expectations, while 20,000,000 with no
                // expectation is still rated Low.
                Data.Bandwidth.Single(r => r.DeviceId == "dev-laptop").Download = laptopDownload;
            }

            var (page, model) = OpenDashboard();

            // The badge follows the latest chart point, so this waits until points exist.
            WaitFor(() => model.BandwidthHistoryData.Count > 0, "the chart points");
            Assert.Equal(badge, model.NetworkUsageBadgeText);
            Assert.Equal((Color)Application.Current.Resources[color], model.NetworkUsageBadgeColor);
            // Missing expectations set NeedsExpectedSpeeds, which shows the customize prompt.
            Assert.Equal(noExpectations, model.NeedsExpectedSpeeds);
            Assert.Equal(noExpectations, VisibleTexts(page).Contains("Customize Network Information"));
        }

        [Fact]
        public void Dashboard_ServesCachedGroupsUntilTheEntryExpires()
        {
            // Sets a three-second cache lifetime for this test only; finally removes it so the
            // default applies to later tests.
            BrivoNex.Helpers.Environment.variables["DefaultCacheTimeSeconds"] = "3";
            try
            {
                var (_, model) = OpenDashboard();
                Assert.Equal(5, model.NumberOfConnectedDevices);
                lock (Data.Gate)
                {
                    // The TV now counts as connected on the server, but the dashboard has not read
                    // that yet.
                    Data.Devices.Single(d => d.Id == "dev-tv").Connected = true;
                }

                // Within the three seconds the cached groups are served, so the count stays 5.
                ReshowDashboard(model);
                Assert.Equal(5, model.NumberOfConnectedDevices);

                // WaitFor allows ten seconds, more than the three-second lifetime.
                WaitFor(() => MonkeyCache.FileStore.Barrel.Current.IsExpired("Groups"), "the groups' cache entry to expire");
                ReshowDashboard(model);
                // After expiry the groups are fetched again: the TV adds a sixth connected device.
                Assert.Equal(6, model.NumberOfConnectedDevices);
                Assert.Contains(model.DisplayedDevices, d => d.Data.Name == "Living Room TV");
            }
            finally
            {
                BrivoNex.Helpers.Environment.variables.Remove("DefaultCacheTimeSeconds");
            }
        }

        [Fact]
        public void DevicesTab_ServesCachedGroupsUntilADeviceVisitForcesARefresh()
        {
            var (page, model) = OpenDevicesTab();
            lock (Data.Gate)
            {
                // Renames the laptop on the server only; the app's cached groups still hold the
                // old name.
                Data.Devices.Single(d => d.Id == "dev-laptop").Name = "Work Laptop";
            }
            var tabs = (RLTabbedNavigationContainer)Application.Current.MainPage;
            // Going to Home and back reloads the Devices tab from the cache, so the old name
            // remains.
            tabs.CurrentPage = tabs.Children[0];
            var dashboard = WaitForPage<DashboardPage, DashboardPageModel>().Item2;
            WaitFor(() => dashboard.PageIsLoaded, "the dashboard");
            tabs.CurrentPage = tabs.Children[1];
            WaitFor(() => Shown == page && model.PageIsLoaded, "the device list again");
            Assert.Contains("Sam's Laptop", Names(model));

            // Opening a device and coming back is what forces the list to fetch fresh groups.
            OpenListedDevice(page, "Mia's Tablet");
            // Leaves the device page through the activity's back button, as a user would.
            BrivoNex.Droid.MainActivity.instance.OnBackPressed();
            WaitFor(() => Shown == page && model.PageIsLoaded && Names(model).Contains("Work Laptop"), "the renamed laptop");

            // The status filter still answers after the page was left and shown again.
            page.FindByName<SfSegmentedControl>("OnlineStatusButtons").SelectedIndex = 1;
            // Index 1 lists the offline TV alone, as it did before the page was left.
            Assert.Equal(new[] { "Living Room TV" }, Names(model));
        }

        [Fact]
        public void DevicePage_WithoutDoNotTrackEntitlementAlertsAndKeepsTracking()
        {
            var (page, model) = OpenDevice("Sam's Laptop");
            var toggle = Tree(page).OfType<Switch>().Single();
            // With no do-not-track entitlement granted, the switch is disabled.
            Assert.False(model.AllowDoNotTrack);
            Assert.False(toggle.IsEnabled);

            // Taps the switch's container, since the disabled switch itself can't be flipped; the
            // row's recognizer shows the upsell alert.
            Tap(toggle.Parent);

            Assert.Contains("Alert: : With a Plus account you can turn off history tracking on any device.", Dialogs);
            Assert.True(model.DeviceTracksHistory);
            // The tap shows the alert only: tracking stays on locally and on the server.
            Assert.False(Server("dev-laptop").DoNotTrack);
        }

        [Theory]
        [InlineData("Alex's Phone", "pause", "Device cannot be paused at this time.")]
        [InlineData("Leo's Console", "unpause", "Device cannot be un-paused at this time.")]
        [InlineData("Alex's Phone", "hide", "Device hidden status could not be updated.")]
        [InlineData("Alex's Phone", "group", "Device's Group could not be changed.")]
        [InlineData("Alex's Phone", "tracking", "Device history tracking status could not be updated.")]
        public void DevicePage_UpdateRefusedByTheServerShowsTheErrorAndKeepsTheState(string name, string action, string error)
        {
            var (page, model) = OpenDevice(name);
            // Captures the texts before the change, to check afterwards that nothing changed.
            var before = VisibleTexts(page);
            lock (Data.Gate)
            {
                // The device is gone from the account: every change of it is refused (404).
                Data.Devices.RemoveAll(d => d.Name == name);
            }

            // Each case starts one update; the server refuses all of them because the device is
            // gone.
            switch (action)
            {
                case "pause":
                    model.OnPauseDeviceClicked.Execute(null);
                    break;
                case "unpause":
                    model.OnUnPauseDeviceClicked.Execute(null);
                    break;
                case "hide":
                    model.OnHideDeviceClicked.Execute(null);
                    break;
                case "group":
                    // The group case goes through the picker and chooses Living Room, a group the
                    // device isn't in.
                    model.OnSelectGroupTapped.Execute(null);
                    var (picker, _) = WaitForPage<GroupSelectModalPage, GroupSelectModalPageModel>();
                    WaitFor(() => Tree(picker).OfType<Label>().Any(l => l.Text == "Living Room"), "the groups to choose from");
                    Tap(Tree(picker).OfType<Label>().Single(l => l.Text == "Living Room").Parent);
                    break;
                case "tracking":
                    // Turning the switch off asks for do-not-track, which the server refuses.
                    Tree(page).OfType<Switch>().Single().IsToggled = false;
                    break;
            }

            WaitFor(() => Dialogs.Contains("Alert: : " + error), "the error alert");
            WaitFor(() => Shown == page, "the device page");
            // After the refusal the page shows exactly what it showed before.
            Assert.Equal(before, VisibleTexts(page));
            Assert.True(model.DeviceTracksHistory);
            // The switch itself is turned back on, not only the model's flag.
            Assert.True(Tree(page).OfType<Switch>().Single().IsToggled);
        }

        [Fact]
        public void RenameDevice_CancelChangesNothing_RefusedNamesAlertThenPointAtTheConnection()
        {
            var (page, model) = OpenDevice("Alex's Phone");

            model.OnNameTapped.Execute(null);
            // Cancel closes the modal with no request and no dialog.
            WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>().Item2.OnCancelButtonPressed.Execute(null);
            WaitFor(() => Shown == page, "the device page");

            // The same blank name is submitted twice: the first refusal shows the first alert and
            // the second shows the connection alert, in this order.
            foreach (var error in new[] { "Something went wrong. Name was not updated. Try again.", "There was a problem communicating with our servers, make sure you have internet access." })
            {
                model.OnNameTapped.Execute(null);
                var (_, rename) = WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>();
                // A name of only spaces is what the server refuses here.
                rename.NewName = "   ";
                rename.OnSubmitButtonPressed.Execute(null);
                WaitFor(() => Dialogs.Contains("Alert: : " + error), error);
            }

            Assert.Equal("Alex's Phone", Server("dev-phone").Name);
            // Exactly two dialogs: the cancel added none.
            Assert.Equal(2, Dialogs.Length);
            Assert.Contains("Alex's Phone", VisibleTexts(page));
        }

        // ---- helpers ----

        /// <summary>
        /// Leaves the Home tab for the Devices tab and comes back, which reloads the dashboard.
        /// </summary>
        static void ReshowDashboard(DashboardPageModel model)
        {
            // Switching to the Devices tab makes the dashboard disappear; coming back makes it
            // appear again and load.
            var tabs = (RLTabbedNavigationContainer)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children[1];
            // Leaving the tab clears PageIsLoaded at once, so the wait below sees the reload and
            // not the old state.
            Assert.False(model.PageIsLoaded);
            tabs.CurrentPage = tabs.Children[0];
            WaitFor(() => model.PageIsLoaded, "the dashboard reloaded");
        }

        /// <summary>
        /// Starts the app signed in and waits until the dashboard has loaded and started its chart
        /// (the end of its appearing), so nothing of it still runs when the test goes on.
        /// </summary>
        (DashboardPage Page, DashboardPageModel Model) OpenDashboard()
        {
            // Set by the "StartTheBandwidthChart" message, which the dashboard sends at the end of
            // appearing.
            bool started = false;
            // The subscription is made before the app starts, so the message can't be sent before
            // anyone listens.
            MessagingCenter.Subscribe<FormsToolkit.MessagingService>(this, "StartTheBandwidthChart", _ => started = true);
            StartSignedIn();
            var (page, model) = WaitForPage<DashboardPage, DashboardPageModel>();
            // All three conditions together mean appearing has finished: chart started, page
            // loaded, groups in.
            WaitFor(() => started && model.PageIsLoaded && model.Groups.Count > 0, "the dashboard's data");
            // Unsubscribing keeps later messages from reaching this closure.
            MessagingCenter.Unsubscribe<FormsToolkit.MessagingService>(this, "StartTheBandwidthChart");
            return (page, model);
        }

        (AllDevicesPage Page, AllDevicesPageModel Model) OpenDevicesTab(bool start = true)
        {
            // With start false the running app is reused and only the tab changes.
            if (start)
            {
                OpenDashboard();
            }
            var tabs = (RLTabbedNavigationContainer)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children[1];
            var (page, model) = WaitForPage<AllDevicesPage, AllDevicesPageModel>();
            // Waits for rows as well as the loaded flag, so callers can use the list at once.
            WaitFor(() => model.PageIsLoaded && model.DisplayedDevices.Count > 0, "the device list");
            return (page, model);
        }

        (DevicePage Page, DevicePageModel Model) OpenDevice(string name)
        {
            var (devices, _) = OpenDevicesTab();
            return OpenListedDevice(devices, name);
        }

        static (DevicePage Page, DevicePageModel Model) OpenListedDevice(AllDevicesPage devices, string name)
        {
            var list = devices.FindByName<SfListView>("AllDevicesListView");
            // Finds the row view by a label holding the name and runs that row's first tap
            // recognizer.
            Tap(list.ItemViews.Single(v => Tree(v).OfType<Label>().Any(l => l.Text == name)));
            return WaitForDevicePage();
        }

        /// <summary>
        /// Taps the device's row among the Dashboard's connected devices.
        /// </summary>
        (DevicePage Page, DevicePageModel Model) OpenDeviceFromDashboard(string name)
        {
            // Picks the first recognizer whose parameter is a displayed device with this name;
            // First throws if there is none.
            var tap = Tree(OpenDashboard().Page).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>()
                .First(t => (t.CommandParameter as BrivoNex.Models.Manage.Dashboard.DisplayedDevice)?.Device.Data.Name == name);
            // Runs the command with its own parameter, as the tap would.
            tap.Command.Execute(tap.CommandParameter);
            return WaitForDevicePage();
        }

        static (DevicePage Page, DevicePageModel Model) WaitForDevicePage()
        {
            // The page is shown before its model's set-up ends, so the next wait follows.
            var (page, model) = WaitForPage<DevicePage, DevicePageModel>();
            // Init ends once the entitlement is known and the sample points are in.
            WaitFor(() => model.BandwidthDeviceData.Count > 0, "the device page's set-up");
            return (page, model);
        }

        static string[] Names(AllDevicesPageModel model)
        {
            // Returns names sorted, so they can be compared with alphabetically written
            // expectations.
            return model.DisplayedDevices.Select(d => d.Data.Name).OrderBy(n => n).ToArray();
        }

        CloudApi.DeviceRecord Server(string id)
        {
            lock (Data.Gate)
            {
                // Single throws, and so fails the test, if no device or more than one has the id.
                return Data.Devices.Single(d => d.Id == id);
            }
        }

        bool Monitoring(bool? set = null)
        {
            lock (Data.Gate)
            {
                // Single requires exactly one router and one "enableBandwidthMonitoring" setting.
                var setting = Data.Routers.Single().Settings.Single(s => s.Name == "enableBandwidthMonitoring");
                // A null argument keeps the value, so the call only reads; Monitoring(false)
                // writes false and then returns false.
                setting.Value = set ?? setting.Value;
                // Equals with a boxed true means any other stored value, null included, reads as
                // off.
                return Equals(setting.Value, true);
            }
        }

        /// <summary>
        /// The element and all below it (a table's cells' views too: cells are no logical children);
        /// with visibleOnly, what the user can see (it and all its parents visible).
        /// </summary>
        static IEnumerable<Element> Tree(Element element, bool visibleOnly = false)
        {
            // With visibleOnly, an invisible element hides its whole subtree, since the walk stops
            // there.
            if (visibleOnly && element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            // A TableView's cells are not logical children, so their views are walked instead.
            var children = element is TableView table
                ? table.Root.SelectMany(section => section).OfType<ViewCell>().Select(cell => (Element)cell.View)
                : ((IElementController)element).LogicalChildren;
            // ToArray takes a copy of the children first, so the walk doesn't fail if the app
            // changes them in the meantime.
            foreach (var child in children.ToArray())
            {
                foreach (var e in Tree(child, visibleOnly))
                {
                    yield return e;
                }
            }
        }

        static string[] VisibleTexts(Element root)
        {
            // Takes a label's or a button's text and drops null or empty ones, in depth-first
            // order.
            return Tree(root, true).Select(e => (e as Label)?.Text ?? (e as Button)?.Text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
        }

        /// <summary>
        /// Does what a tap on the view does: runs the first tap recognizer in it.
        /// </summary>
        static void Tap(Element view)
        {
            // The first recognizer in depth-first order, starting at the view itself; First throws
            // if there is none.
            var tap = Tree(view).OfType<View>().SelectMany(v => v.GestureRecognizers).OfType<TapGestureRecognizer>().First();
            // Only the recognizer's Command is run, with its CommandParameter.
            tap.Command.Execute(tap.CommandParameter);
        }
    }
}
