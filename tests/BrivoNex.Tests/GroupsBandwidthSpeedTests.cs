/*
 * UI tests for the app's group, bandwidth, speed test and network settings pages. Each test starts
 * the app signed in and reaches a page by taps, commands or the More tab. It then waits on
 * dialogs, view-model properties or label texts, and checks the fixture's cloud data in Data.
 * Every read or change of Data happens under Data.Gate. Changes made before the app starts shape
 * what it loads. CloudUnreachable scopes an outage, and the error dialogs are awaited inside that
 * scope. The private helpers at the end hold the shared navigation paths and the simulated input
 * (Tap, Press, Enqueue).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoNex.PageModels.Manage;
using BrivoNex.PageModels.Manage.Modals;
using BrivoNex.Pages.Manage;
using BrivoNex.Pages.Manage.Modals;
using CloudApi;
using IO.Swagger.Model;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;

namespace BrivoNex.Tests
{
    /// <summary>
    /// Jobs 26-31 (groups), 32 (bandwidth) and 34-36 (speed test), and the rules and error paths
    /// they rest on.
    /// </summary>
    public class GroupsBandwidthSpeedTests : AppTest
    {
        /// <summary>
        /// Hands the xUnit fixture to AppTest. The class keeps no per-test state of its own.
        /// </summary>
        public GroupsBandwidthSpeedTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Job26_NewGroupTileCreatesTheGroupShownInTheStrip()
        {
            StartSignedIn();
            var (page, dashboard) = WaitForDashboard();
            // The strip's footer is the new-group tile, and its items are the group tiles found by
            // their label texts.
            var strip = page.FindByName<SfListView>("HomeGroupsListView");

            // Tap climbs from the footer to the nearest tap recognizer, so the tap need not land
            // on the exact view that holds it.
            Tap(strip.FooterView);
            var (_, modal) = WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>();
            // The title tells this create flow apart from the rename flow, which reuses the same
            // modal with "Rename Group".
            Assert.Equal("Create A New Group", modal.Title);
            modal.NewName = "Study";
            modal.OnSubmitButtonPressed.Execute(null);

            // The reload that the modal's closing starts runs alongside the creation; whichever ends
            // last, once both have, the cached list and the strip on Home have the new group.
            WaitFor(() => dashboard.PageIsLoaded && MonkeyCache.FileStore.Barrel.Current.Get<List<CommonGroupResponse>>("Groups").Any(g => g.Name == "Study"), "the cached groups");
            lock (Data.Gate)
            {
                // The new group must belong to the signed-in account and must not be marked as the
                // default group.
                Assert.Contains(Data.Groups, g => g.Name == "Study" && g.AccountId == "acct-1001" && !g.Default);
            }
            WaitFor(() => dashboard.PageIsLoaded && strip.ItemViews.Any(v => Texts(v).Contains("Study")), "the new group's tile");
        }

        [Fact]
        public void Job27_GroupTileOpensTheGroupWithItsDevices()
        {
            var group = OpenGroup("Kids");

            // Names are sorted so the check does not depend on the order the page lists the
            // devices in.
            Assert.Equal(new[] { "Leo's Console", "Mia's Tablet" }, group.Model.Devices.Select(d => d.Data.Name).OrderBy(n => n));
            Assert.Contains("Kids", Texts(group.Page));

            // Back on the Dashboard, which loads again.
            BrivoNex.Droid.MainActivity.instance.OnBackPressed();
            // WaitForDashboard also waits for the groups to reload, so this checks that returning
            // reloads the Dashboard.
            WaitForDashboard();
        }


        [Fact]
        public void GroupPage_ShownAgainWithoutUserOrGroupsAlertsAndKeepsItsLists()
        {
            var (_, group) = OpenGroup("Kids");
            // Opening the rename modal and then cancelling it makes the group page appear again,
            // which starts its reload.
            group.ChangeNameClicked.Execute(null);
            var (_, modal) = WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>();
            using (CloudUnreachable())
            {
                // A phone whose cache was cleared, with the network down; the group page shows again.
                MonkeyCache.FileStore.Barrel.Current.EmptyAll();
                // With the cache emptied and the cloud unreachable, the reload cannot get user or
                // group data, which raises the alert.
                modal.OnCancelButtonPressed.Execute(null);
                WaitFor(() => Dialogs.Contains("Alert: : Could not load Group information."), "the alert");
            }
            // The Kids group's two devices from before the failed reload are still listed.
            Assert.Equal(2, group.Devices.Count);
        }
        [Fact]
        public void Job28_RenameGroupFromItsNameRow()
        {
            var (page, _) = OpenGroup("Kids");

            // The name row is found by its label, and Tap climbs from that label to the row's
            // recognizer.
            Tap(Descendants(page).OfType<Label>().First(l => l.Text == "Kids"));
            var (_, modal) = WaitForPage<ChangeNameModalPage, ChangeNameModalPageModel>();
            Assert.Equal("Rename Group", modal.Title);
            // The rename modal opens pre-filled with the current name.
            Assert.Equal("Kids", modal.NewName);
            modal.NewName = "Children";
            modal.OnSubmitButtonPressed.Execute(null);

            // Shown is the page on top, so this reads the group page's labels after the modal
            // closes.
            WaitFor(() => Texts(Shown).Contains("Children"), "the new name on the group page");
            lock (Data.Gate)
            {
                // grp-kids is the Kids group's id in the fixture data.
                Assert.Equal("Children", Data.Group("grp-kids").Name);
            }
        }

        [Fact]
        public void Job29_GroupPhotoIsPickedResizedUploadedAndTheAvatarReloads()
        {
            var (page, group) = OpenGroup("Parents");
            var avatar = page.FindByName<FFImageLoading.Forms.CachedImage>("AvatarImage");
            // The finally block clears the static photo path and deletes the temp file even if an
            // assertion fails, so later tests do not pick this photo.
            try
            {
                // Sets the file that the gallery pick yields: a 64x48 PNG written by WritePng.
                Plugin.Media.CrossMedia.PickedPhotoPath = WritePng();
                Tap(avatar);
                var (photoPage, photo) = WaitForPage<UploadPhotoPage, UploadPhotoPageModel>();
                WaitFor(() => photo.HasSelectedAnImage, "the picked photo");
                // The load count is taken just before the upload, so the later check counts only
                // loads the upload caused.
                int loads = avatar.LoadCount;
                Press(photoPage, "Upload Image");

                WaitFor(() => Dialogs.Contains("Toast: : Image Uploaded"), "the upload toast");
                AvatarRecord uploaded;
                lock (Data.Gate)
                {
                    // Single fails unless exactly one avatar was stored for the Parents group.
                    uploaded = Data.Avatars.Single(a => a.GroupId == "grp-parents");
                    // The group's Avatar value must end with the stored file's path under
                    // /avatars/.
                    Assert.EndsWith("/avatars/" + uploaded.FileName, Data.Group("grp-parents").Avatar);
                }
                using (var image = SixLabors.ImageSharp.Image.Load(uploaded.Bytes))
                {
                    // The 64x48 picture arrives as 200x200, so the app resized it before
                    // uploading.
                    Assert.Equal((200, 200), (image.Width, image.Height));
                }
                Assert.Equal("image/png", uploaded.ContentType);
                // After the upload the photo page has closed and the group page is on top again.
                Assert.Same(page, Shown);
                Assert.EndsWith(uploaded.FileName, ((UriImageSource)avatar.Source).Uri.ToString());
                // The new source, the cache invalidation and GroupPage's "ReloadAvatar" each load it.
                Assert.Equal(loads + 3, avatar.LoadCount);

                // Back on the Dashboard, the group's tile shows the new picture.
                group.CoreMethods.PopPageModel();
                // Popping the group page returns to the Dashboard, whose strip is looked up
                // afresh.
                var strip = WaitForDashboard().Page.FindByName<SfListView>("HomeGroupsListView");
                // The Parents tile has exactly one CachedImage, and the wait ends once its URI
                // points at the uploaded file.
                WaitFor(() => ((UriImageSource)Descendants(strip.ItemViews.First(v => Texts(v).Contains("Parents"))).OfType<FFImageLoading.Forms.CachedImage>().Single().Source).Uri.ToString().EndsWith(uploaded.FileName), "the new picture on the Parents tile");
            }
            finally
            {
                // Deletes the temp PNG that WritePng created.
                File.Delete(Plugin.Media.CrossMedia.PickedPhotoPath);
                Plugin.Media.CrossMedia.PickedPhotoPath = null;
            }
        }

        [Fact]
        public void Job30_DeleteGroupAfterConfirmingMovesItsDevicesToGuest()
        {
            var (page, _) = OpenGroup("Living Room");

            // The confirm dialog takes its answer from this queue, so "Delete" must be queued
            // before the press that raises it.
            Enqueue("Delete");
            Press(page, "Delete Group");

            // A confirmed delete returns to the Dashboard.
            WaitForDashboard();
            // Joining all dialog entries with newlines lets Contains match the confirm text inside
            // any one of them.
            Assert.Contains("Confirm: Delete the Living Room Group?: ", string.Join("\n", Dialogs));
            lock (Data.Gate)
            {
                // grp-media is the Living Room group, and Data.Group gives null once it is gone.
                Assert.Null(Data.Group("grp-media"));
                // Deleting the group moves its device to grp-guest.
                Assert.Equal("grp-guest", Data.Device("dev-tv").GroupId);
            }
        }

        [Fact]
        public void Job31_PauseAllThenUnpauseAllDevicesOfTheGroup()
        {
            var (page, group) = OpenGroup("Parents");

            // The pause and play buttons carry no text, so they are matched by their circle-button
            // icon.
            Press(page, b => b is ButtonCircle.FormsPlugin.Abstractions.CircleButton c && c.Icon == "fa-pause");
            WaitFor(() => group.AllPaused, "the group paused");
            lock (Data.Gate)
            {
                // Both devices of the Parents group must now be disabled.
                Assert.False(Data.Device("dev-phone").Enabled || Data.Device("dev-laptop").Enabled);
            }

            Press(page, b => b is ButtonCircle.FormsPlugin.Abstractions.CircleButton c && c.Icon == "fa-play");
            WaitFor(() => !group.AllPaused, "the group unpaused");
            lock (Data.Gate)
            {
                // Unpausing turns both devices back on.
                Assert.True(Data.Device("dev-phone").Enabled && Data.Device("dev-laptop").Enabled);
            }
        }

        [Fact]
        public void Job32_BandwidthPerDeviceOverTheChosenPeriod()
        {
            // OpenBandwidth grants 24 hours of summary and 72 hours of detail, and returns once
            // data is loaded.
            var (page, bandwidth) = OpenBandwidth();
            // The last ten minutes' five-minute reports (255 MB each), the laptop's share first.
            Assert.Equal("MB", bandwidth.TotalRoundDisplayMetric);
            Assert.Equal(new[] { "Sam's Laptop", "Mia's Tablet", "Alex's Phone", "Visitor's Phone" }, bandwidth.CurrentDisplayList.Select(d => d.Label));
            // The laptop's share is shown rounded, as 48 percent.
            Assert.Equal(48, bandwidth.CurrentDisplayList[0].RoundPercentage);

            // The period control is the segmented control whose items include "3 days", the same
            // lookup as Segments.
            var period = Descendants(page).OfType<Syncfusion.XForms.Buttons.SfSegmentedControl>().Single(c => ((IList<string>)c.ItemsSource).Contains("3 days"));
            // Index 3 is the three-day period, and its total switches the unit to GB.
            period.SelectedIndex = 3;
            WaitFor(() => bandwidth.PageLoaded && bandwidth.TotalRoundDisplayMetric == "GB", "the three days' total");
            // The seed's devices report for the last eight hours: 95 or 96 reports of 255 MB.
            Assert.InRange(bandwidth.TotalRoundDisplayNumber, 24.2, 24.5);
            // The laptop still leads the list over the longer period.
            Assert.Equal("Sam's Laptop", bandwidth.CurrentDisplayList[0].Label);
        }

        /// <summary>
        /// Issue 27: a period picked later ends now, and a failed reload leaves the loading state.
        /// </summary>
        [Fact]
        public void Bandwidth_PeriodPickedLaterEndsNowAndAFailedReloadShowsTheError()
        {
            var (page, bandwidth) = OpenBandwidth();
            // The page was opened twenty minutes ago.
            typeof(BandwidthPageModel).GetField("beforeTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(bandwidth, DateTime.Now.AddMinutes(-20));
            // Segments finds the same period control that Job32 located by hand.
            var period = Segments(page, "3 days");
            // Index 1 is the one-hour period.
            period.SelectedIndex = 1;
            // A report newer than ten minutes ago shows the window ends now, not at the page's
            // opening time set twenty minutes back through reflection.
            WaitFor(() => bandwidth.PageLoaded && bandwidth.LatestBandwidthReportTime > DateTime.Now.AddMinutes(-10), "the last hour's reports up to now");

            using (CloudUnreachable())
            {
                // Picking a period while offline makes the reload fail.
                period.SelectedIndex = 3;
                // PageLoaded turning true together with the error dialog shows the failed reload
                // left the loading state.
                WaitFor(() => bandwidth.PageLoaded && Dialogs.Any(d => d.Contains("Bandwidth failed to update")), "the error");
            }
        }

        /// <summary>
        /// Issue 27: groups that cannot be loaded give the page's errors, end the loading and leave
        /// an empty list that switches to upload.
        /// </summary>
        [Fact]
        public void Bandwidth_GroupsNotLoadedShowTheErrorsAndTheSwitchStillWorks()
        {
            // Both grants are set before the app starts, matching what OpenBandwidth grants.
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            Grant("BANDWIDTH_DETAIL_HOURS", 72);
            StartSignedIn();
            var (_, dashboard) = WaitForDashboard();
            // Dropping the cached groups forces the bandwidth page to fetch them, which fails
            // while the cloud is unreachable.
            Session.RemoveFromCache("Groups");
            using (CloudUnreachable())
            {
                dashboard.OnBandwidthClicked.Execute(null);
                var (page, bandwidth) = WaitForPage<BandwidthPage, BandwidthPageModel>();
                // The page raises the Error 6336 dialog twice, and PageLoaded must still turn
                // true.
                WaitFor(() => bandwidth.PageLoaded && Dialogs.Count(d => d.Contains("Error 6336")) == 2, "both errors");
                // Index 1 of the control that lists "Uploaded" switches the view to upload.
                Segments(page, "Uploaded").SelectedIndex = 1;
                // With no groups loaded, the upload view has an empty list and does not throw.
                Assert.Empty(bandwidth.CurrentDisplayList);
            }
        }

        [Fact]
        public void Job34_SpeedTestPageShowsTheLatestResultsAndTheHistory()
        {
            // The history entitlement is what lets ShowChart be true. EntitlementsDenied, which
            // lacks it, sees no chart.
            Grant("PERFTEST_HISTORY_DAYS", 30);
            var (page, speed) = OpenSpeedTest();

            // The latest download, upload and latency are compared together as one tuple.
            Assert.Equal((98.4, 19.68, 18), (speed.LatestDownload, speed.LatestUpload, speed.LatestLatency));
            Assert.True(speed.ShowChart);
            Assert.Equal(3, speed.ConnectionHistoryDataDownload.Count);
            Assert.Equal(3, speed.ConnectionHistoryDataUpload.Count);
            // History points are ordered by measurement time. The newest download, 98.4, is the
            // latest result above.
            Assert.Equal(new[] { 94.4, 96.8, 98.4 }, speed.ConnectionHistoryDataDownload.OrderBy(p => p.MeasurementTime).Select(p => p.Download.Value));
            // The latest test in the fixture data is about five hours old.
            Assert.InRange((DateTime.Now - speed.LatestTestTime).TotalHours, 4.9, 5.1);
            // The rounded download figure appears among the page's labels.
            Assert.Contains("98", Texts(page));
        }

        [Fact]
        public void Job35_RunSpeedTestAsksTheRouterAndShowsTheNewResultOnRefresh()
        {
            lock (Data.Gate)
            {
                // The router's next manual download result is set to 11,000,000 bytes per second.
                // At eight bits per byte that is 88 Mbps.
                Data.Router("rtr-1").Download = 11000000;
            }
            var (page, speed) = OpenSpeedTest();

            Press(page, "Run Speed Test");
            // The remote-test notice proves the run was sent to the router.
            WaitFor(() => Dialogs.Any(d => d.StartsWith("Alert: : A speed test is being performed remotely")), "the notice");
            // The run button is hidden while the test runs.
            Assert.True(speed.HideSTButton);
            // Exactly three manual tests created since the fixture started must reach the router
            // for one run.
            WaitFor(() => { lock (Data.Gate) { return Data.Perftests.Count(t => t.CreationType == PerftestResponse.CreationTypeEnum.MANUAL && t.CreationTime >= Data.StartTime) == 3; } }, "three tests asked of the router");

            // Refresh is a label with a tap recognizer, not a button.
            Tap(Descendants(page).OfType<Label>().First(l => l.Text == "Refresh"));
            // 11,000,000 × 8 / 1,000,000 gives the 88 waited for, and the button and running state
            // must both be reset.
            WaitFor(() => speed.LatestDownload == 88 && speed.ShowSTButton && !speed.IsRunningSpeedTest, "the new result");
            // The new result adds a fourth point to the three in the history.
            Assert.Equal(4, speed.ConnectionHistoryDataDownload.Count);
        }

        [Fact]
        public void Job36_NetworkSettingsAreSavedWhenLeavingThePage()
        {
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            // The schedule grant is what lets ShowIntervals be true.
            Grant("ALLOW_PERFTEST_SCHEDULE");
            StartSignedIn();
            WaitForDashboard();
            var menu = OpenMore();
            // Opens the Network entry of the More tab, the same path OpenNetworkSettings takes.
            menu.AppMenuItems.Single(i => i.Id == "Network").OnSelected.Execute(null);
            var (_, settings) = WaitForPage<SpeedTestSettingsPage, SpeedTestSettingsPageModel>();
            WaitFor(() => settings.ShowPage, "the settings");
            // The stored 12,500,000 bytes per second shows as 100 Mbps, with a weekly schedule and
            // a 0 percent threshold.
            Assert.Equal((100, 20, "Weekly", 0), (settings.DownloadSpeed, settings.UploadSpeed, settings.SelectedInterval, settings.UsagePercentageThreshold));
            Assert.True(settings.ShowIntervals && settings.HardwareIsCapable);

            // 200 Mbps is stored as 200,000,000 / 8 = 25,000,000 bytes per second, the value the
            // wait below looks for.
            settings.DownloadSpeed = 200;
            settings.SelectedInterval = "Daily";
            settings.UsagePercentageThreshold = 50;
            // The back press leaves the page, which is when the settings are saved.
            BrivoNex.Droid.MainActivity.instance.OnBackPressed();

            // Saved, then read back into the cache.
            WaitFor(() => MonkeyCache.FileStore.Barrel.Current.Get<AccountsPerftestSettings>("PerftestSettings").Expectations.Download == 25000000, "the saved settings");
            // The assertions read the account record that the save wrote into Data.
            lock (Data.Gate)
            {
                var saved = Data.Account("acct-1001").PerftestSettings;
                // The unchanged 20 Mbps upload is stored as 20,000,000 / 8 = 2,500,000.
                Assert.Equal(2500000, saved.Expectations.Upload);
                Assert.Equal(AccountsPerftestSettingsInterval.Daily, saved.Scheduling.Download.Interval);
                // The delays are the 50 percent threshold of each expectation: 25,000,000 × 0.5 =
                // 12,500,000 and 2,500,000 × 0.5 = 1,250,000.
                Assert.Equal((12500000, 1250000), (saved.Scheduling.Download.DelayLoadDown, saved.Scheduling.Upload.DelayLoadUp));
            }
        }

        [Fact]
        public void SpeedTest_TheBestResultCountsARunningTestWithoutAResultAsNone()
        {
            // One finished download of 12,500,000 bytes per second, plus an upload still running
            // with no Result.
            var tests = new System.Collections.ObjectModel.Collection<PerftestResponse>
            {
                new PerftestResponse { Type = PerftestType.DOWNLOAD, Status = PerftestStatus.DONE, Result = 12500000 },
                new PerftestResponse { Type = PerftestType.UPLOAD, Status = PerftestStatus.In_progress }
            };
            // GetMaxSpeedTestResult is private and instance-level, so it is reached through
            // reflection.
            var max = typeof(BrivoNex.Helpers.PerformanceTestUtilities).GetMethod("GetMaxSpeedTestResult", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // The result is 12,500,000 × 8 / 1,000,000 = 100, so the running upload adds nothing
            // and does not stop the calculation.
            Assert.Equal(100d, max.Invoke(new BrivoNex.Helpers.PerformanceTestUtilities(), new object[] { tests, "all", false }));
        }

        [Fact]
        public void SpeedTest_ARunTheCloudCannotTakeEndsTheRunningStateWithAnError()
        {
            var (page, speed) = OpenSpeedTest();
            using (CloudUnreachable())
            {
                // The press happens offline, so the cloud never takes the run.
                Press(page, "Run Speed Test");
                WaitFor(() => Dialogs.Contains("alert: The speed test could not be started. Please try again.: Error"), "the failure");
            }
            // A failed start must leave the button shown and the running state cleared.
            Assert.True(speed.ShowSTButton && !speed.IsRunningSpeedTest);
            // The remote-test notice is only shown for a run the cloud accepted.
            Assert.DoesNotContain(Dialogs, d => d.Contains("A speed test is being performed"));
        }

        [Fact]
        public void SpeedTest_RefreshAfterAFailedLoadShowsTheError()
        {
            StartSignedIn();
            // The first item of the tuple is the DashboardPage, named dashboard here.
            var (dashboard, _) = WaitForDashboard();
            // Without the cached account, the speed test page must load it from the cloud, which
            // is unreachable.
            Session.RemoveFromCache("Account");
            using (CloudUnreachable())
            {
                Tap(Descendants(dashboard).OfType<Label>().First(l => l.Text == "Speed Test"));
                var (_, speed) = WaitForPage<SpeedTestPage, SpeedTestPageModel>();
                WaitFor(() => Dialogs.Any(d => d.Contains("Failed to get information about your network.")), "the load failure");
                // Refresh retries the failed load.
                speed.OnRefreshClicked.Execute(null);
                // Two copies of the message show the refresh failed again, and PageIsLoaded must
                // still end true.
                WaitFor(() => Dialogs.Count(d => d.Contains("Failed to get information about your network.")) == 2 && speed.PageIsLoaded, "the refresh failure");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NetworkSettings_OpenWithoutAScheduleOrWithoutAnExpectedDownload(bool schedule)
        {
            lock (Data.Gate)
            {
                var stored = Data.Account("acct-1001").PerftestSettings;
                if (schedule)
                {
                    // With true, the account has no schedule at all.
                    stored.Scheduling = null;
                }
                else
                {
                    // With false, the expected download is missing while the schedule remains.
                    stored.Expectations.Download = null;
                    stored.Scheduling.Download.DelayLoadDown = 6250000;
                }
            }
            var settings = OpenNetworkSettings();
            WaitFor(() => settings.ShowPage, "the settings");
            // No schedule gives 100 Mbps and "Never". A missing expected download shows 1 Mbps and
            // keeps "Weekly". Both cases show a 0 percent threshold.
            Assert.Equal((schedule ? 100 : 1, schedule ? "Never" : "Weekly", 0), (settings.DownloadSpeed, settings.SelectedInterval, settings.UsagePercentageThreshold));
        }

        [Fact]
        public void NetworkSettings_ClosingOfflineOrAfterAFailedLoadSavesNothingAndDoesNotCrash()
        {
            var settings = OpenNetworkSettings();
            WaitFor(() => settings.ShowPage, "the settings");
            // A change is pending, so leaving the page tries to save it.
            settings.DownloadSpeed = 200;
            using (CloudUnreachable())
            {
                // Leaving while offline makes the save fail.
                BrivoNex.Droid.MainActivity.instance.OnBackPressed();
                WaitFor(() => Dialogs.Contains("Alert: Error: Your network settings could not be updated. Please try again."), "the save failure");

                // With the cached account gone, reopening must load from the cloud and fail.
                Session.RemoveFromCache("Account");
                // false reopens the page from the menu without restarting the app.
                settings = OpenNetworkSettings(false);
                WaitFor(() => Dialogs.Any(d => d.Contains("Error 3579")), "the load failure");
                // Leaving after a failed load must return to the menu without an exception.
                BrivoNex.Droid.MainActivity.instance.OnBackPressed();
                WaitFor(() => Shown is MenuPage, "the menu");
            }
            lock (Data.Gate)
            {
                // The stored expectation is still 12,500,000, the starting value, so neither close
                // saved anything.
                Assert.Equal(12500000, Data.Account("acct-1001").PerftestSettings.Expectations.Download);
            }
        }

        [Fact]
        public void NetworkSettings_ABandwidthSwitchTheRouterDoesNotTakeSnapsBack()
        {
            // The bandwidth summary grant is set before the app starts.
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            var settings = OpenNetworkSettings();
            WaitFor(() => settings.ShowPage && settings.HardwareIsCapable, "the settings");
            using (CloudUnreachable())
            {
                // The toggle reaches the router while the cloud is down, so it fails.
                settings.AllowBandwidthMonitoring = false;
                WaitFor(() => Dialogs.Contains("Alert: Error: Bandwidth monitoring could not be changed. Please try again."), "the failure");
            }
            // After the failure the switch and its status text return to enabled.
            Assert.True(settings.AllowBandwidthMonitoring);
            Assert.Equal("enabled", settings.BandwidthMonitoringStatusText);
        }

        /// <summary>
        /// Pass false to reuse the running app. The caller must then already be signed in, since
        /// the Dashboard wait is skipped too.
        /// </summary>
        SpeedTestSettingsPageModel OpenNetworkSettings(bool start = true)
        {
            if (start)
            {
                StartSignedIn();
                WaitForDashboard();
            }
            // Single fails if the Network entry is missing or appears twice.
            OpenMore().AppMenuItems.Single(i => i.Id == "Network").OnSelected.Execute(null);
            return WaitForPage<SpeedTestSettingsPage, SpeedTestSettingsPageModel>().Item2;
        }

        [Fact]
        public void Bandwidth_ADeviceTheAppDoesNotKnowIsListedAsUnknownDevice()
        {
            lock (Data.Gate)
            {
                // With no group, the visitor's device matches no loaded device.
                Data.Device("dev-visitor").GroupId = null;
            }
            var (_, bandwidth) = OpenBandwidth();

            // Such a device is listed under the label "Unknown Device" and carries no Device.
            var unknown = bandwidth.CurrentDisplayList.Single(d => d.Label == "Unknown Device");
            Assert.Null(unknown.Device);
            // The unmatched device keeps its row, so the list still has four entries.
            Assert.Equal(4, bandwidth.CurrentDisplayList.Count);
            // An unmatched device raises no Error 6336 dialog.
            Assert.DoesNotContain(Dialogs, d => d.Contains("Error 6336"));
            // Its row opens nothing.
            bandwidth.OnDeviceSelected.Execute(unknown);
            // Runs pending UI work, so any navigation the command queued has happened before Shown
            // is checked.
            Forms.RunPending();
            Assert.IsType<BandwidthPage>(Shown);
        }

        [Theory]
        [InlineData("perftest", "SpeedTest", "Bandwidth")]
        [InlineData("bandwidth", "Bandwidth", "SpeedTest")]
        public void MoreTab_SpeedTestAndBandwidthEntriesFollowTheirOwnDashboardFlags(string capability, string shown, string notShown)
        {
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            lock (Data.Gate)
            {
                var capabilities = Data.Router("rtr-1").Capabilities;
                // The router keeps only the one capability under test.
                capabilities.Clear();
                capabilities.Add(capability);
            }
            StartSignedIn();
            WaitForDashboard();

            var menu = OpenMore();
            // Each capability alone decides its own More entry, independent of the other.
            Assert.Contains(menu.AppMenuItems, i => i.Id == shown);
            Assert.DoesNotContain(menu.AppMenuItems, i => i.Id == notShown);
        }

        [Fact]
        public void SpeedTest_AResumedTestPastItsTimeCompletesTheProgressBarOnce()
        {
            lock (Data.Gate)
            {
                // An hour-long test time keeps the router from finishing the resumed test on its
                // own.
                Data.Router("rtr-1").TestSeconds = 3600;
                // A manual download created 120 seconds before the fixture's current time, with a
                // 15-second duration, is already past its time.
                Data.Perftests.Add(new PerftestRecord { Id = "pt-running", AccountId = "acct-1001", Type = PerftestType.DOWNLOAD, Status = PerftestStatus.In_progress, CreationType = PerftestResponse.CreationTypeEnum.MANUAL, CreationTime = Data.Now() - 120, Duration = 15 });
            }
            StartSignedIn();
            WaitForDashboard();
            // The test was started from this phone two minutes ago.
            Session.SetCache("SpeedTestStartTime", DateTime.Now.AddMinutes(-2), 300);
            // Opening the page finds the running test and the cached start time from two minutes
            // ago.
            var (page, speed) = OpenSpeedTest();

            // The page has exactly one linear progress bar.
            var bar = Descendants(page).OfType<Syncfusion.XForms.ProgressBar.SfLinearProgressBar>().Single();
            // The bar turns indeterminate once its progress completes.
            WaitFor(() => bar.IsIndeterminate, "the completed bar");
            Assert.True(speed.IsRunningSpeedTest);
            // Reads the private backing field of the ProgressCompleted event through reflection to
            // list its subscribers.
            var handlers = ((Delegate)typeof(Syncfusion.XForms.ProgressBar.SfLinearProgressBar).GetField("ProgressCompleted", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(bar)).GetInvocationList();
            // Exactly one handler belongs to the page, so completion was hooked once.
            Assert.Single(handlers, h => h.Target == page);
        }

        [Fact]
        public void EntitlementsDenied_BandwidthShowsTheUpgradeNagAndSpeedTestNoChart()
        {
            // Only the summary grant is given, so detail entitlements are missing.
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            StartSignedIn();
            var (_, dashboard) = WaitForDashboard();

            dashboard.OnBandwidthClicked.Execute(null);
            var (page, bandwidth) = WaitForPage<BandwidthPage, BandwidthPageModel>();
            WaitFor(() => bandwidth.ShowUpgradeNag, "the upgrade nag");
            // Without the detail entitlement the detailed view is off and the list stays empty.
            Assert.False(bandwidth.AllowDetailedView);
            Assert.Empty(bandwidth.CurrentDisplayList);
            Assert.Contains("Upgrade to Plus", Texts(page));

            bandwidth.CoreMethods.PopPageModel();
            // false skips the sign-in because the app is already running and back on the
            // Dashboard.
            var (_, speed) = OpenSpeedTest(false);
            Assert.Equal(98.4, speed.LatestDownload);
            // Without the history entitlement the latest result is still shown, but no chart.
            Assert.False(speed.ShowChart);
        }

        [Fact]
        public void GuestGroupRefusesRenamePhotoAndDelete()
        {
            var (page, group) = OpenGroup("Guest");

            // The Guest group reports that it cannot be deleted.
            Assert.False(group.CanDeleteGroup);
            // The name tap and the avatar tap each raise the cannot-be-edited alert, which the
            // count of 2 below checks.
            Tap(Descendants(page).OfType<Label>().First(l => l.Text == "Guest"));
            Tap(page.FindByName<FFImageLoading.Forms.CachedImage>("AvatarImage"));
            group.OnCanDeleteGroupClicked.Execute(null);

            WaitFor(() => Dialogs.Contains("Alert: : The Guest group cannot be deleted."), "the refusal to delete");
            Assert.Equal(2, Dialogs.Count(d => d == "Alert: : The Guest group cannot be edited."));
            // None of the three actions left the group page.
            Assert.Same(page, Shown);
            lock (Data.Gate)
            {
                // The Guest group keeps its name.
                Assert.Equal("Guest", Data.Group("grp-guest").Name);
            }
        }

        [Fact]
        public void ServerRefusals_OversizedPhotoAndFailedDeleteShowTheAppsMessages()
        {
            var (page, _) = OpenGroup("Parents");
            lock (Data.Gate)
            {
                // The fixture's cloud refuses any avatar over 100 bytes.
                Data.AvatarMaxBytes = 100;
            }
            try
            {
                // The same picked-photo setup as Job29, cleaned up in finally.
                Plugin.Media.CrossMedia.PickedPhotoPath = WritePng();
                Tap(page.FindByName<FFImageLoading.Forms.CachedImage>("AvatarImage"));
                var (photoPage, photo) = WaitForPage<UploadPhotoPage, UploadPhotoPageModel>();
                WaitFor(() => photo.HasSelectedAnImage, "the picked photo");
                Press(photoPage, "Upload Image");
                // The app shows its own message for the refused size.
                WaitFor(() => Dialogs.Contains("Toast: : Image is too large."), "the size refusal");
            }
            finally
            {
                File.Delete(Plugin.Media.CrossMedia.PickedPhotoPath);
                Plugin.Media.CrossMedia.PickedPhotoPath = null;
            }
            lock (Data.Gate)
            {
                // A refused upload stores no avatar.
                Assert.Empty(Data.Avatars);
                // Meanwhile the group was deleted elsewhere.
                Data.Groups.Remove(Data.Group("grp-parents"));
            }

            // Waits for the photo page to close before pressing on the group page.
            WaitFor(() => Shown == page, "the group page again");
            // Confirms the delete, so the request is made for a group that no longer exists.
            Enqueue("Delete");
            Press(page, "Delete Group");
            // The failed delete shows the app's message with its error code.
            WaitFor(() => Dialogs.Contains("Alert: : The group could not be deleted. Error 92018"), "the delete failure");
            // A failed delete stays on the group page.
            Assert.Same(page, Shown);
        }

        // ---- helpers ----

        (DashboardPage Page, DashboardPageModel Model) WaitForDashboard()
        {
            var (page, model) = WaitForPage<DashboardPage, DashboardPageModel>();
            // Waits until the groups are loaded, so any caller can rely on a filled group list. A
            // Dashboard with no groups would time out here.
            WaitFor(() => model.PageIsLoaded && model.Groups.Count > 0, "the dashboard's groups");
            return (page, model);
        }

        (GroupPage Page, GroupPageModel Model) OpenGroup(string name)
        {
            // Always starts the app, so OpenGroup must be the test's first navigation.
            StartSignedIn();
            var (page, _) = WaitForDashboard();
            var strip = page.FindByName<SfListView>("HomeGroupsListView");
            // Waits for the tile, since the strip fills after the Dashboard's groups load.
            WaitFor(() => strip.ItemViews.Any(v => Texts(v).Contains(name)), "the " + name + " tile");
            Tap(strip.ItemViews.First(v => Texts(v).Contains(name)));
            var group = WaitForPage<GroupPage, GroupPageModel>();
            // Waits for the named group and at least one device, so only groups with devices open
            // through this helper.
            WaitFor(() => group.Item2.Group.Name == name && group.Item2.Devices.Count > 0, "the group's devices");
            return group;
        }

        (BandwidthPage Page, BandwidthPageModel Model) OpenBandwidth()
        {
            // Grants 24 hours of summary and 72 hours of detail before the app starts, enough for
            // the detailed view.
            Grant("BANDWIDTH_SUMMARY_HOURS", 24);
            Grant("BANDWIDTH_DETAIL_HOURS", 72);
            StartSignedIn();
            var (_, dashboard) = WaitForDashboard();
            dashboard.OnBandwidthClicked.Execute(null);
            var bandwidth = WaitForPage<BandwidthPage, BandwidthPageModel>();
            // HasData makes callers start from a filled list.
            WaitFor(() => bandwidth.Item2.PageLoaded && bandwidth.Item2.HasData, "the bandwidth list");
            return bandwidth;
        }

        static Syncfusion.XForms.Buttons.SfSegmentedControl Segments(Page page, string segment)
        {
            // Single fails if no segmented control, or more than one, lists the given segment.
            return Descendants(page).OfType<Syncfusion.XForms.Buttons.SfSegmentedControl>().Single(c => ((IList<string>)c.ItemsSource).Contains(segment));
        }

        (SpeedTestPage Page, SpeedTestPageModel Model) OpenSpeedTest(bool start = true)
        {
            // false skips the sign-in, but the Dashboard must still be showing, because the Speed
            // Test label is tapped there.
            if (start)
            {
                StartSignedIn();
            }
            var (page, _) = WaitForDashboard();
            Tap(Descendants(page).OfType<Label>().First(l => l.Text == "Speed Test"));
            var speed = WaitForPage<SpeedTestPage, SpeedTestPageModel>();
            // Waits for both the loaded flag and the page being shown before returning.
            WaitFor(() => speed.Item2.PageIsLoaded && speed.Item2.ShowSpeedTestPage, "the speed test results");
            return speed;
        }

        MenuPageModel OpenMore()
        {
            // The main page is the tab bar, and child 2 is the More tab.
            var tabs = (TabbedPage)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children[2];
            var (_, menu) = WaitForPage<MenuPage, MenuPageModel>();
            // The Settings entry is what the wait uses as the sign that the menu has filled.
            WaitFor(() => menu.AppMenuItems.Any(i => i.Id == "Settings"), "the menu");
            return menu;
        }

        /// <summary>
        /// Does what a tap on the element does: the nearest tap recognizer on it or above it.
        /// </summary>
        static void Tap(Element element)
        {
            // Climbs from the element through its parents, as a real tap would bubble to an
            // enclosing recognizer.
            for (var e = element; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    // The recognizer is fired with the view that carries it, not with the element
                    // first passed in.
                    tap.SendTapped((View)e);
                    return;
                }
            }
            // No recognizer on the element or any ancestor fails the test.
            Assert.Fail("nothing to tap on " + element);
        }

        static void Press(Element root, string text)
        {
            Press(root, b => b.Text == text);
        }

        static void Press(Element root, Func<Button, bool> match)
        {
            // FirstOrDefault, then NotNull, turns a missing button into an assertion failure
            // instead of a null reference.
            var button = Descendants(root).OfType<Button>().FirstOrDefault(match);
            Assert.NotNull(button);
            button.SendClicked();
        }

        static void Enqueue(string answer)
        {
            // The answers queue is shared, so the queue itself is locked to keep this enqueue from
            // racing with the code that takes answers. Answers are used in the order they were
            // queued.
            lock (Acr.UserDialogs.UserDialogs.Answers)
            {
                Acr.UserDialogs.UserDialogs.Answers.Enqueue(answer);
            }
        }

        /// <summary>
        /// A small 64x48 PNG of one colour, written to a temporary file: the gallery's photo.
        /// </summary>
        static string WritePng()
        {
            // A GUID in the name keeps repeated or parallel runs from writing over each other's
            // file.
            var path = Path.Combine(Path.GetTempPath(), "brivonex-photo-" + Guid.NewGuid().ToString("N") + ".png");
            // A 64x48 picture filled with one colour.
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(64, 48, new SixLabors.ImageSharp.PixelFormats.Rgba32(40, 120, 200)))
            {
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, path);
            }
            return path;
        }

        static List<string> Texts(Element root)
        {
            // Only Label texts are gathered, skipping nulls. Button texts are not included.
            return Descendants(root).OfType<Label>().Where(l => l.Text != null).Select(l => l.Text).ToList();
        }
    }
}
