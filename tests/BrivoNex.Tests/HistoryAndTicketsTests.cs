/*
 * Drives the history and support-ticket screens end to end, reached through the More tab. Each
 * test first changes the shared Data store under the lock on Data.Gate. It then opens its screen
 * through OpenHistory, OpenSupport or OpenTicket and acts by running the commands of buttons and
 * tap gestures found by walking the logical tree. It waits on page-model flags and list item views
 * before it asserts, and after a save it reads the store back under the same lock, so both the
 * screen and the server side are checked. Spans wrapped in CloudUnreachable are where calls are
 * expected to fail, and a later action outside them checks the recovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrivoNex.CustomClasses;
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
    /// Jobs 37 to 44: browsing history (list, filters, one visit) and support tickets (list, new
    /// ticket, thread, full message, reply), started from the More tab.
    /// </summary>
    public class HistoryAndTicketsTests : AppTest
    {
        public HistoryAndTicketsTests(AppFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Job37_HistoryLoadsTheNextPageAtTheEndUntilTheLastOne()
        {
            // The 100 added visits, all on archive.test, sort after the seed's, so the history now
            // spans two server pages: 100 rows, then 26.
            AddOlderVisits(100);
            var (_, model, list) = OpenHistory();

            // The server pages 100 visits at a time; 126 are not noise (4 of the seed's are).
            Assert.Equal(100, list.ItemViews.Count);
            // HasPrevious is expected true here because a second server page exists.
            Assert.Contains("tubevids.test", Texts(list.ItemViews[0]));
            Assert.True(model.HasPrevious);

            // ScrollToEnd returns true while another page can be loaded; the last call below
            // returns false once the final page is in.
            Assert.True(list.ScrollToEnd());
            WaitFor(() => list.ItemViews.Count == 126, "the last page");
            // Indices 0 to 25 hold the seed's 26 visits, ending with homework-helper.test, and 26
            // to 125 hold the added archive.test visits.
            Assert.Contains("homework-helper.test", Texts(list.ItemViews[25]));
            Assert.Contains("archive.test", Texts(list.ItemViews[125]));
            Assert.False(list.ScrollToEnd());
        }

        [Fact]
        public void Job38_FiltersApplyCategoryAndTypeFromTheFirstPage()
        {
            var (history, model, list) = OpenHistory();
            var filters = OpenFilters(history);

            // The two pickers are told apart by the collection they are bound to: CategoryStrings
            // for the category, Types for the visit type.
            Find<Picker>(filters, p => p.ItemsSource == ((FiltersModalPageModel)filters.BindingContext).CategoryStrings).SelectedItem = "Games";
            Find<Picker>(filters, p => p.ItemsSource == ((FiltersModalPageModel)filters.BindingContext).Types).SelectedItem = "Blocked";
            Press(filters, "Apply");

            // Both filters together leave 2 visits, against 4 for Games alone below, so the type
            // is applied as well; Shown == history also proves the modal closed.
            WaitFor(() => Shown == history && list.ItemViews.Count == 2, "the filtered history");
            Assert.All(list.ItemViews, v => Assert.Contains("blockcraft-games.test", Texts(v)));
            // Device names are sorted before the compare, so row order does not matter.
            Assert.Equal(new[] { "Leo's Console", "Mia's Tablet" }, model.DisplayedVisits.Select(v => v.Item.DeviceName).OrderBy(n => n));
        }

        /// <summary>
        /// Issue 27: reopened filters show the category applied.
        /// </summary>
        [Fact]
        public void Filters_ReopenedShowTheCategoryApplied()
        {
            var (history, _, list) = OpenHistory();
            var filters = OpenFilters(history);
            // A lambda rather than a found picker, because it reads the variable filters on each
            // call: once filters is reassigned below, it searches the reopened modal.
            Func<Picker> categories = () => Find<Picker>(filters, p => p.ItemsSource == ((FiltersModalPageModel)filters.BindingContext).CategoryStrings);
            categories().SelectedItem = "Games";
            Press(filters, "Apply");
            // Games alone matches 4 seed visits.
            WaitFor(() => Shown == history && list.ItemViews.Count == 4, "the games");

            filters = OpenFilters(history);
            // The reopened modal must take the category from the applied filter, not start from
            // its default.
            Assert.Equal("Games", categories().SelectedItem);
        }

        /// <summary>
        /// Issue 27: categories that cannot be loaded give an alert, and two of the same name are
        /// listed once; the form shows either way.
        /// </summary>
        [Fact]
        public void Filters_CategoriesNotLoadedOrSharingANameStillShowTheForm()
        {
            var (history, _, _) = OpenHistory();
            // Only this first open runs without the network, so the categories fail to load;
            // OpenFilters still returns, so ShowFilters has to turn on after the failure too.
            using (CloudUnreachable())
            {
                var failed = (FiltersModalPageModel)OpenFilters(history).BindingContext;
                Assert.Contains(Dialogs, d => d.Contains("Categories were not loaded."));
                // The modal is closed through its page model so the next OpenFilters starts from
                // the history page.
                Complete(failed.CoreMethods.PopPageModel());
            }
            lock (Data.Gate)
            {
                // A second category named Games under another Id.
                Data.Categories.Add(new CategoriesListResponse { Id = "cat-games-2", Name = "Games" });
            }
            var filters = (FiltersModalPageModel)OpenFilters(history).BindingContext;
            // Assert.Single with a value checks that exactly one entry equals "Games", so the two
            // same-named categories are listed once.
            Assert.Single(filters.CategoryStrings, "Games");
            // Still one alert: the second open, with the network back, raised none.
            Assert.Single(Dialogs, d => d.Contains("Categories were not loaded."));
        }

        [Fact]
        public void Job39_TappingAVisitShowsTheSiteAndItsVulgarWords()
        {
            var (_, _, list) = OpenHistory();
            // The visit row is found by its domain label rather than by index.
            Tap(list.ItemViews.First(v => Texts(v).Contains("adult-site.test")));

            var (page, visit) = WaitForPage<VisitPage, VisitPageModel>();
            // Allowed stays null until the site details arrive, so it marks the end of that load.
            WaitFor(() => visit.Allowed != null, "the site details");
            var texts = Texts(page);
            Assert.Contains("Adults Only", texts);
            Assert.Contains("Content for adults.", texts);
            Assert.Contains("Kids Filter", texts);
            Assert.Equal("Blocked", visit.Allowed);

            // The vulgar words are checked only after this press.
            Press(page, "Show the vulgar words found on this site");
            Assert.Contains("explicit, nsfw", Texts(page));
        }

        [Fact]
        public void Job40_SupportListsTicketsOpenFirst()
        {
            var (_, tickets, list) = OpenSupport();

            // The expected order tkt-1 then tkt-2 is also the row order the two labels below
            // check.
            Assert.Equal(new[] { "tkt-1", "tkt-2" }, tickets.AllTickets.Select(t => t.Id));
            Assert.Contains("Wi-Fi drops in the evening", Texts(list.ItemViews[0]));
            Assert.Contains("Speed slower than my plan", Texts(list.ItemViews[1]));
        }

        [Fact]
        public void Job41_NewTicketReachesTheServerAndHeadsTheList()
        {
            var (ticketing, tickets, list) = OpenSupport();
            // The New Ticket button sits in the list's header view, so it is searched there.
            Press(list.HeaderView, "New Ticket");
            var (page, creation) = WaitForPage<TicketCreationPage, TicketCreationPageModel>();
            // The editors are filled only once Loaded is true.
            WaitFor(() => creation.Loaded, "the new ticket form");

            // Editors are taken in tree order: the first is the subject and the second the body,
            // as the store check below confirms.
            var editors = Descendants(page).OfType<Editor>().ToList();
            editors[0].Text = "Printer offline";
            editors[1].Text = "The printer dropped off the network today.";
            Press(page, "Submit");

            // Three rows means the list reloaded from the server, with the new ticket at index 0.
            WaitFor(() => Shown == ticketing && list.ItemViews.Count == 3, "the reloaded list");
            Assert.Contains("Printer offline", Texts(list.ItemViews[0]));
            lock (Data.Gate)
            {
                // Single throws if the subject was stored twice or not at all, so a double submit
                // fails the test.
                var ticket = Data.Tickets.Single(t => t.Subject == "Printer offline");
                // acct-1001 is the account every seeded ticket in this file is filed under.
                Assert.Equal("acct-1001", ticket.AccountId);
                Assert.Equal("The printer dropped off the network today.", ticket.Messages.Single().Body);
            }
        }

        [Fact]
        public void Job42_TicketThreadShowsEveryMessageOldestFirst()
        {
            var (_, details, list) = OpenTicket("tkt-1");

            // Message ids in thread order, msg-1 first.
            Assert.Equal(new[] { "msg-1", "msg-2", "msg-3" }, details.Messages.Select(m => m.Details.Id));
            // Row 0 shows the sender's address, row 1 the support team, and row 2 the last message
            // body.
            Assert.Contains("alex@household.test", Texts(list.ItemViews[0]));
            Assert.Contains("Riverside Fibre Support", Texts(list.ItemViews[1]));
            Assert.Contains("Moved it as shown. I will watch it tonight.", Texts(list.ItemViews[2]));
        }

        [Fact]
        public void Job43_FullMessageShowsTheHtmlWithItsImage()
        {
            var (_, _, list) = OpenTicket("tkt-1");
            // The button is on the second message row, the one from support.
            Press(list.ItemViews[1], "See Full Message With Images");

            var (page, _) = WaitForPage<TicketDetailsWebViewPage, TicketDetailsWebViewPageModel>();
            // IsType both checks that the source is inline HTML and returns it typed, so its Html
            // can be read.
            var source = Assert.IsType<HtmlWebViewSource>(Find<WebView>(page).Source);
            // The image is embedded as a base64 PNG data URI inside the HTML.
            Assert.Contains("<img src=\"data:image/png;base64,", source.Html);
            Assert.Contains("Let us know if the drops continue.", source.Html);
        }

        [Fact]
        public void Job44_ReplyReachesTheServerAndEndsTheThread()
        {
            var (detailsPage, details, list) = OpenTicket("tkt-1");
            // Reply is in the footer view of the messages list.
            Press(list.FooterView, "Reply");
            var (page, _) = WaitForPage<TicketReplyPage, TicketReplyPageModel>();

            Find<Editor>(page).Text = "Still dropping at 8pm.";
            Press(page, "Send");

            // Four rows: the three seeded messages plus the reply, last because the thread is
            // oldest first.
            WaitFor(() => Shown == detailsPage && list.ItemViews.Count == 4, "the reloaded thread");
            Assert.Contains("Still dropping at 8pm.", Texts(list.ItemViews[3]));
            lock (Data.Gate)
            {
                // Last() is the newest stored message, which must be the reply.
                Assert.Equal("Still dropping at 8pm.", Data.Tickets.Single(t => t.Id == "tkt-1").Messages.Last().Body);
            }
        }

        /// <summary>
        /// Issue 28: a new ticket or a reply that the network drops shows an alert and stays on its
        /// page with its text, to be sent again.
        /// </summary>
        [Fact]
        public void Tickets_ANewTicketOrReplyThatFailsStaysToSendAgain()
        {
            var (ticketing, tickets, list) = OpenSupport();
            Press(list.HeaderView, "New Ticket");
            var (page, creation) = WaitForPage<TicketCreationPage, TicketCreationPageModel>();
            WaitFor(() => creation.Loaded, "the new ticket form");
            // Set on the model, not through the editors; the second Submit below reuses this text
            // without retyping it, which shows the failure kept it.
            creation.Subject = "Printer offline";
            creation.Body = "The printer dropped off the network today.";
            using (CloudUnreachable())
            {
                Press(page, "Submit");
                // Loaded has to be true again after the failure, so the form is usable for the
                // retry.
                WaitFor(() => creation.Loaded && Dialogs.Any(d => d.Contains("Failed to create your ticket.")), "the failed ticket");
            }
            // A failed submit must not navigate away.
            Assert.Same(page, Shown);
            Press(page, "Submit");
            WaitFor(() => Shown == ticketing && list.ItemViews.Count == 3, "the new ticket");

            // The new ticket now heads the list, so tkt-1's row is found by its index in
            // AllTickets rather than taken as row 0.
            Tap(list.ItemViews[tickets.AllTickets.ToList().FindIndex(t => t.Id == "tkt-1")]);
            var (detailsPage, _) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
            // messagesListView is the thread list of the details page; its footer holds Reply.
            Press(detailsPage.FindByName<SfListView>("messagesListView").FooterView, "Reply");
            var (replyPage, reply) = WaitForPage<TicketReplyPage, TicketReplyPageModel>();
            reply.NewMessageText = "Still dropping at 8pm.";
            using (CloudUnreachable())
            {
                Press(replyPage, "Send");
                WaitFor(() => reply.Loaded && Dialogs.Any(d => d.Contains("Failed to send your reply.")), "the failed reply");
            }
            Assert.Same(replyPage, Shown);
            Press(replyPage, "Send");
            // Back on the thread means the second Send reached the server.
            WaitFor(() => Shown == detailsPage, "the thread");
            lock (Data.Gate)
            {
                Assert.Equal("Still dropping at 8pm.", Data.Tickets.Single(t => t.Id == "tkt-1").Messages.Last().Body);
            }
        }

        /// <summary>
        /// Issue 28: a new ticket form opened while the account cannot load shows an alert on submit.
        /// </summary>
        [Fact]
        public void Tickets_SubmitWithoutTheAccountShowsAnAlert()
        {
            var (_, _, list) = OpenSupport();
            // With the cached account removed, the form has to load it, and inside the using that
            // load fails with Error 4985.
            Session.RemoveFromCache("Account");
            using (CloudUnreachable())
            {
                Press(list.HeaderView, "New Ticket");
                var (page, creation) = WaitForPage<TicketCreationPage, TicketCreationPageModel>();
                WaitFor(() => creation.Loaded && Dialogs.Any(d => d.Contains("Error 4985")), "the account error");
                creation.Subject = "Printer offline";
                creation.Body = "The printer dropped off the network today.";
                // Subject and body are set but no account is known, so the model must alert
                // instead of sending.
                Press(page, "Submit");
                WaitFor(() => Dialogs.Any(d => d.Contains("Failed to create your ticket.")), "the alert");
                // Loaded stays true after the alert, so the form is not left loading.
                Assert.True(creation.Loaded);
                Assert.Same(page, Shown);
            }
        }

        /// <summary>
        /// Issue 28: a next page that the network drops is tried once more; a page that the retry
        /// loads is kept.
        /// </summary>
        [Fact]
        public void Tickets_NextPageAfterADroppedNetworkIsKept()
        {
            // Eleven old tickets plus the two seeded make 13: two server pages of 10 and 3.
            AddOldTickets(11);
            var (_, tickets, list) = OpenSupport();
            using (CloudUnreachable())
            {
                // With the network down the next-page load fails; LoadingMoreTickets turning false
                // marks that it gave up.
                Assert.True(list.ScrollToEnd());
                WaitFor(() => !tickets.LoadingMoreTickets, "the load to give up");
            }
            // The failed page adds nothing to the first 10 rows.
            Assert.Equal(10, list.ItemViews.Count);
            using (CloudUnreachable())
            {
                // The first try fails; its retry, once the network is back, gets the page.
                Assert.True(list.ScrollToEnd());
            }
            // 13 rows: the retried page appended the 3 remaining tickets.
            WaitFor(() => list.ItemViews.Count == 13, "the retried page");
            // old-10 was created 310 hours before StartTime, the oldest ticket, so it comes last.
            Assert.Equal("old-10", tickets.AllTickets.Last().Id);
        }

        /// <summary>
        /// Issue 28: a server error on the next page shows the loading error, and a later load that
        /// works shows the list again.
        /// </summary>
        [Fact]
        public void Tickets_ServerErrorShowsUntilALaterLoadWorks()
        {
            AddOldTickets(11);
            var (ticketing, tickets, list) = OpenSupport();
            // A record the server cannot read makes it answer 500 to the ticket list.
            lock (Data.Gate)
            {
                Data.Tickets.Add(null);
            }
            Assert.True(list.ScrollToEnd());
            // LoadingError is waited for rather than a dialog; the reload below must clear it.
            WaitFor(() => tickets.LoadingError, "the loading error");
            lock (Data.Gate)
            {
                // The null record goes before the reload, or the server would answer 500 again.
                Data.Tickets.Remove(null);
            }

            // Leaving for tab 0 and coming back to tab 2 makes the ticket page appear again and
            // reload; Shown == ticketing shows the More tab kept it on its stack.
            var tabs = (TabbedPage)Application.Current.MainPage;
            tabs.CurrentPage = tabs.Children[0];
            WaitFor(() => Shown is DashboardPage, "the dashboard");
            tabs.CurrentPage = tabs.Children[2];
            // 10 rows: the reload gives the first page.
            WaitFor(() => Shown == ticketing && tickets.Loaded && !tickets.LoadingError && list.ItemViews.Count == 10, "the list again");
        }

        /// <summary>
        /// Issue 28: a thread that the network drops stops loading after one retry, and a scroll to
        /// the end keeps the page that a retry loads.
        /// </summary>
        [Fact]
        public void Tickets_ThreadAfterADroppedNetworkLoadsOnScroll()
        {
            var (_, _, list) = OpenSupport();
            // Declared outside the using so the page and model stay in scope after the network is
            // back.
            TicketDetailsPage page;
            TicketDetailsPageModel details;
            using (CloudUnreachable())
            {
                Tap(list.ItemViews[0]);
                (page, details) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
                // Loaded turns true even though the thread failed, so the test can go on.
                WaitFor(() => details.Loaded, "the load to give up");
            }
            // The given-up load left no messages.
            Assert.Empty(details.Messages);
            using (CloudUnreachable())
            {
                // The scroll's first try fails inside the using; the three messages come from its
                // retry after it.
                Assert.True(page.FindByName<SfListView>("messagesListView").ScrollToEnd());
            }
            WaitFor(() => details.Messages.Count == 3, "the retried page");
        }

        /// <summary>
        /// Ids carry two digits, old-00 to old-10 for 11; each ticket is closed and created 300 + i
        /// hours (3600 seconds each) before StartTime, so old-00 is the newest and each next one an
        /// hour older.
        /// </summary>
        void AddOldTickets(int count)
        {
            lock (Data.Gate)
            {
                for (int i = 0; i < count; i++)
                {
                    Data.Tickets.Add(new TicketRecord { Id = "old-" + i.ToString("D2"), AccountId = "acct-1001", Subject = "Old question " + i, Status = TicketStatus.CLOSED, CreatedAt = Data.StartTime - (300 + i) * 3600 });
                }
            }
        }

        /// <summary>
        /// Issue 12: a history that fits in one server page used to show as empty.
        /// </summary>
        [Fact]
        public void History_OnlyPageIsShownWithoutNoiseAndLoadMoreStops()
        {
            // The seed's 26 visits, besides its 4 noise ones, fit in one page of 100.
            var (_, model, list) = OpenHistory();

            Assert.Equal(26, list.ItemViews.Count);
            // Noise visits stay hidden unless the filter asks for them.
            Assert.DoesNotContain(model.DisplayedVisits, v => v.Item.Noise == true);
            Assert.False(model.NoHistory);
            // False: the only page is in, so no further load starts.
            Assert.False(list.ScrollToEnd());
        }

        [Fact]
        public void History_LoadMoreFailureShowsAToastAndKeepsTheList()
        {
            AddOlderVisits(100);
            var (_, model, list) = OpenHistory();
            lock (Data.Gate)
            {
                // The key of the first page is its last visit: gone, the server refuses the key.
                var last = Data.Visits.Where(v => !v.Noise).OrderByDescending(v => v.Time).ThenBy(v => v.Id).ElementAt(99);
                Data.Visits.Remove(last);
            }

            Assert.True(list.ScrollToEnd());
            // The toast arrives as a dialog text.
            WaitFor(() => Dialogs.Any(d => d.Contains("More history could not be loaded, try again in a few seconds.")), "the toast");
            // IsBusy false means the failed load has ended, so the row count below is final.
            WaitFor(() => !list.IsBusy, "the list to settle");
            Assert.Equal(100, list.ItemViews.Count);
        }

        [Fact]
        public void Filters_ShowNoiseAndSearchReachTheServerAndResetClearsThem()
        {
            var (history, model, list) = OpenHistory();

            var filters = OpenFilters(history);
            // The only Switch on the form is the noise toggle, so Find takes the first.
            Find<Switch>(filters).IsToggled = true;
            // The search box is found by its placeholder; "ad-track" matches ad-tracker.test.
            Find<Entry>(filters, e => e.Placeholder == "i.e. google").Text = "ad-track";
            Press(filters, "Apply");
            // 4 rows: the seed's 4 noise visits, all on ad-tracker.test.
            WaitFor(() => Shown == history && list.ItemViews.Count == 4, "the noise visits");
            Assert.All(model.DisplayedVisits, v => Assert.Equal("ad-tracker.test", v.Item.DomainName));

            filters = OpenFilters(history);
            // Reopened filters keep the toggle on.
            Assert.True(Find<Switch>(filters).IsToggled);
            Press(filters, "Reset Filters");
            // Reset brings back all 26 non-noise visits.
            WaitFor(() => Shown == history && list.ItemViews.Count == 26, "the whole history");

            // A third open checks that Noise is off on the model, not only on the switch.
            Assert.False(((FiltersModalPageModel)OpenFilters(history).BindingContext).Noise);
        }

        [Fact]
        public void Filters_TimeFrameOfThePickersLimitsTheHistory()
        {
            var (history, _, list) = OpenHistory();
            var filters = OpenFilters(history);

            // Row 0 starts an hour ago and row 1 ends ten minutes ago.
            PickTime(filters, 0, DateTime.Now.AddMinutes(-60));
            PickTime(filters, 1, DateTime.Now.AddMinutes(-10));
            Press(filters, "Apply");

            // Between an hour and ten minutes ago: v03, v04 and v05.
            WaitFor(() => Shown == history && list.ItemViews.Count == 3, "the time frame");
            // From each row, the first label ending in .test is its domain, compared in row order.
            Assert.Equal(new[] { "morning-news.test", "bargain-mall.test", "chatter-social.test" }, list.ItemViews.Select(v => Texts(v).First(t => t.EndsWith(".test"))));
        }

        [Fact]
        public void Visit_SiteDetailsFailureShowsAnAlert()
        {
            lock (Data.Gate)
            {
                // Without its domain record, the site details for morning-news.test cannot be
                // served.
                Data.Domains.Remove("morning-news.test");
            }
            var (_, _, list) = OpenHistory();
            Tap(list.ItemViews.First(v => Texts(v).Contains("morning-news.test")));

            var (_, visit) = WaitForPage<VisitPage, VisitPageModel>();
            WaitFor(() => Dialogs.Any(d => d.Contains("Site specific information was not loaded.")), "the alert");
            // Allowed stays null because the details never arrived.
            Assert.Null(visit.Allowed);
        }

        [Fact]
        public void Tickets_EmptySubjectBodyOrReplyIsNotSent()
        {
            var (ticketing, _, list) = OpenSupport();
            Press(list.HeaderView, "New Ticket");
            var (page, creation) = WaitForPage<TicketCreationPage, TicketCreationPageModel>();
            WaitFor(() => creation.Loaded, "the new ticket form");

            var editors = Descendants(page).OfType<Editor>().ToList();
            editors[0].Text = "Only a subject";
            Press(page, "Submit");
            // The subject is cleared before the body is set, so the second Submit has a body but
            // no subject.
            editors[0].Text = "";
            editors[1].Text = "Only a body";
            Press(page, "Submit");
            // Neither submit left the page.
            Assert.Same(page, Shown);

            // The form is closed through its page model, and the list shows again.
            Complete(creation.CoreMethods.PopPageModel());
            WaitFor(() => Shown == ticketing, "the ticket list");
            Tap(list.ItemViews[0]);
            var (detailsPage, _) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
            Press(detailsPage.FindByName<SfListView>("messagesListView").FooterView, "Reply");
            var (replyPage, _) = WaitForPage<TicketReplyPage, TicketReplyPageModel>();
            // Send with an empty reply.
            Press(replyPage, "Send");
            Assert.Same(replyPage, Shown);

            lock (Data.Gate)
            {
                // The store still holds only its 2 seeded tickets, and the first still has its 3
                // messages.
                Assert.Equal(2, Data.Tickets.Count);
                Assert.Equal(3, Data.Tickets[0].Messages.Count);
            }
        }

        [Fact]
        public void Tickets_ListAndThreadPageThroughEveryServerPage()
        {
            AddOldTickets(11);
            lock (Data.Gate)
            {
                for (int i = 0; i < 10; i++)
                {
                    // Ten notes on the first stored ticket, created 20 down to 11 hours before
                    // StartTime: note-0 at 20 hours, note-9 at 11.
                    Data.Tickets[0].Messages.Add(new MessageRecord { Id = "note-" + i, Sender = AppFixture.Email, Body = "Note " + i, CreatedAt = Data.StartTime - (20 - i) * 3600 });
                }
            }
            var (_, tickets, list) = OpenSupport();

            // The server pages 10 tickets (and 10 messages) at a time.
            Assert.Equal(10, list.ItemViews.Count);
            // True: a second page of 3 tickets remains.
            Assert.True(list.ScrollToEnd());
            WaitFor(() => list.ItemViews.Count == 13, "the second page of tickets");
            // The old tickets follow tkt-1 and tkt-2, starting with old-00, the newest of them.
            Assert.Equal(new[] { "tkt-1", "tkt-2", "old-00" }, tickets.AllTickets.Take(3).Select(t => t.Id));
            Assert.Equal("old-10", tickets.AllTickets.Last().Id);
            // False: both pages are in.
            Assert.False(list.ScrollToEnd());

            Tap(list.ItemViews[0]);
            var (_, details) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
            WaitFor(() => details.Loaded, "the thread");
            // 13 messages over two pages of 10; msg-1 and msg-2 are older than the notes and msg-3
            // newer, so the notes sit between them.
            var expected = new[] { "msg-1", "msg-2" }.Concat(Enumerable.Range(0, 10).Select(i => "note-" + i)).Concat(new[] { "msg-3" });
            Assert.Equal(expected, details.Messages.Select(m => m.Details.Id));
        }

        /// <summary>
        /// Issue 18: the reload on coming back starts from the first page, not the next one.
        /// </summary>
        [Fact]
        public void Tickets_BackFromATicketWithMorePagesKeepsTheFirstPage()
        {
            lock (Data.Gate)
            {
                // Nine old tickets with one-digit Ids, making 11: one more than a page.
                for (int i = 0; i < 9; i++)
                {
                    Data.Tickets.Add(new TicketRecord { Id = "old-" + i, AccountId = "acct-1001", Subject = "Old question " + i, Status = TicketStatus.CLOSED, CreatedAt = Data.StartTime - (300 + i) * 3600 });
                }
            }
            var (ticketing, tickets, list) = OpenSupport();
            Tap(list.ItemViews[0]);
            var (_, details) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
            WaitFor(() => details.Loaded, "the thread");

            // Going back to the list reloads it.
            Complete(details.CoreMethods.PopPageModel());
            // 10 rows: the reload gives the first page, not the second, which would hold 1 ticket.
            WaitFor(() => Shown == ticketing && tickets.Loaded && list.ItemViews.Count == 10, "the first page again");
            Assert.Equal(new[] { "tkt-1", "tkt-2", "old-0" }, tickets.AllTickets.Take(3).Select(t => t.Id));
        }

        /// <summary>
        /// Issue 18: the device picker lists the loaded groups' devices.
        /// </summary>
        [Fact]
        public void Filters_DevicePickedFromTheGroupsNarrowsTheHistory()
        {
            var (history, model, list) = OpenHistory();
            var filters = OpenFilters(history);

            ((FiltersModalPageModel)filters.BindingContext).OnSelectDeviceTapped.Execute(null);
            // The device picker opens as its own modal page.
            var (picker, _) = WaitForPage<DeviceSelectionModalPage, DeviceSelectionModalPageModel>();
            WaitFor(() => Texts(picker).Contains("Leo's Console"), "the devices to pick from");
            // The label has no tap gesture of its own; its parent row does.
            Tap(Find<Label>(picker, l => l.Text == "Leo's Console").Parent);
            WaitFor(() => Shown == filters, "the filters again");
            Press(filters, "Apply");

            // 3 of the seed's visits come from Leo's Console.
            WaitFor(() => Shown == history && list.ItemViews.Count == 3, "the device's history");
            Assert.All(model.DisplayedVisits, v => Assert.Equal("Leo's Console", v.Item.DeviceName));
        }

        /// <summary>
        /// Issue 8: the ticket page models read the user the app caches under "User", and take the
        /// account from it; an account the server refuses gives Error 4985.
        /// </summary>
        [Fact]
        public void Tickets_TakeTheAccountOfTheUserCachedUnderUser()
        {
            var (ticketing, _, list) = OpenSupport();
            Tap(list.ItemViews[0]);
            var (detailsPage, details) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
            WaitFor(() => details.Loaded, "the thread");

            Session.RemoveFromCache("Account");
            // The cached user now carries acct-other, the account the server refuses.
            Session.SetCache("User", new CommonUserReturn { AccountId = "acct-other", Email = AppFixture.Email }, 600);
            // The wait is for an exact count, so each step below must add exactly one alert: a
            // missing or repeated one fails.
            Action<int, string> expectError = (count, where) =>
                WaitFor(() => Dialogs.Count(d => d.Contains("Error 4985")) == count, "the account error of " + where);

            // Refresh reloads the thread with the other account: the first alert.
            Press(detailsPage, "Refresh");
            expectError(1, "the thread");
            Press(detailsPage.FindByName<SfListView>("messagesListView").FooterView, "Reply");
            var (_, reply) = WaitForPage<TicketReplyPage, TicketReplyPageModel>();
            // Opening the reply page: the second.
            expectError(2, "the reply");
            Complete(reply.CoreMethods.PopPageModel());
            // Coming back to the thread reloads it: the third.
            expectError(3, "the thread again");
            Complete(details.CoreMethods.PopPageModel());
            WaitFor(() => Shown == ticketing, "the ticket list");
            // Back on the ticket list: the fourth.
            expectError(4, "the ticket list");
            Press(list.HeaderView, "New Ticket");
            WaitForPage<TicketCreationPage, TicketCreationPageModel>();
            // The new ticket form: the fifth.
            expectError(5, "the new ticket form");
        }

        void AddOlderVisits(int count)
        {
            lock (Data.Gate)
            {
                for (int i = 0; i < count; i++)
                {
                    // Archive visits on dev-laptop in cat-news, four days (4 × 86,400 seconds)
                    // before StartTime and 600 seconds apart; old-000 is the newest and old-099 is
                    // 59,400 seconds older.
                    Data.Visits.Add(new VisitRecord { Id = "old-" + i.ToString("D3"), DeviceId = "dev-laptop", Domain = "archive.test", CategoryId = "cat-news", Time = Data.StartTime - 4 * 86400 - i * 600 });
                }
            }
        }

        /// <summary>
        /// Starts signed in, taps the More tab and then the menu row with this id.
        /// </summary>
        static void OpenMore(string id)
        {
            StartSignedIn();
            WaitFor(() => Shown is DashboardPage, "the dashboard");
            // Its load ends first, so that a network drop in a test reaches only the page opened.
            WaitFor(() => ((DashboardPageModel)Shown.BindingContext).PageIsLoaded, "the dashboard's load");
            var tabs = (TabbedPage)Application.Current.MainPage;
            // Children[2] is the More tab.
            tabs.CurrentPage = tabs.Children[2];
            var (menu, _) = WaitForPage<MenuPage, MenuPageModel>();
            var rows = menu.FindByName<SfListView>("AppMenuListView");
            // The menu rows appear only after the menu loads, so the row is waited for by the Id
            // of its AppMenuItem binding context before the tap.
            WaitFor(() => rows.ItemViews.Any(v => ((AppMenuItem)v.BindingContext).Id == id), "the menu row " + id);
            Tap(rows.ItemViews.First(v => ((AppMenuItem)v.BindingContext).Id == id));
        }

        static (HistoryPage, HistoryPageModel, SfListView) OpenHistory()
        {
            OpenMore("History");
            var (page, model) = WaitForPage<HistoryPage, HistoryPageModel>();
            var list = page.FindByName<SfListView>("listView");
            // Both the spinner off and at least one row are needed; an empty history would never
            // satisfy this wait.
            WaitFor(() => !model.ShowLoadingSpinner && list.ItemViews.Count > 0, "the visits");
            return (page, model, list);
        }

        static FiltersModalPage OpenFilters(HistoryPage history)
        {
            // The first IconImage on the history page is the filter icon; Tap runs the first tap
            // gesture found inside it.
            Tap(Find<Plugin.Iconize.IconImage>(history));
            var (page, model) = WaitForPage<FiltersModalPage, FiltersModalPageModel>();
            // ShowFilters marks that the category load ended, whether or not it worked.
            WaitFor(() => model.ShowFilters, "the categories");
            return page;
        }

        static (TicketingPage, TicketingPageModel, SfListView) OpenSupport()
        {
            OpenMore("Support");
            var (page, model) = WaitForPage<TicketingPage, TicketingPageModel>();
            var list = page.FindByName<SfListView>("listView");
            // Loaded plus at least one row; an empty ticket list would never satisfy this.
            WaitFor(() => model.Loaded && list.ItemViews.Count > 0, "the tickets");
            return (page, model, list);
        }

        static (TicketDetailsPage, TicketDetailsPageModel, SfListView) OpenTicket(string id)
        {
            var (_, tickets, list) = OpenSupport();
            // Rows follow AllTickets order, so the id's index there is its row.
            Tap(list.ItemViews[tickets.AllTickets.ToList().FindIndex(t => t.Id == id)]);
            var (page, model) = WaitForPage<TicketDetailsPage, TicketDetailsPageModel>();
            WaitFor(() => model.Loaded, "the thread");
            return (page, model, page.FindByName<SfListView>("messagesListView"));
        }

        /// <summary>
        /// Yields the root first, then each child's subtree in order, lazily as it is enumerated.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var inner in Descendants(child))
                {
                    yield return inner;
                }
            }
        }

        static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            // A null match takes the first element of type T; First throws when nothing matches.
            return Descendants(root).OfType<T>().First(e => match == null || match(e));
        }

        static List<string> Texts(Element root)
        {
            // Label texts in tree order, with null texts dropped.
            return Descendants(root).OfType<Label>().Select(l => l.Text).Where(t => t != null).ToList();
        }

        /// <summary>
        /// A tap on the first element (this one or inside it) that has a tap gesture.
        /// </summary>
        static void Tap(Element root)
        {
            // Only recognizers with a command count; the command runs directly with its parameter,
            // with no gesture event.
            var tap = Descendants(root).OfType<View>().SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>()).First(t => t.Command != null);
            tap.Command.Execute(tap.CommandParameter);
        }

        static void Press(Element root, string text)
        {
            // Hidden buttons are skipped, so a visible one sharing the text is found; the command
            // runs without a CanExecute check.
            var button = Find<Button>(root, b => b.Text == text && b.IsVisible);
            button.Command.Execute(button.CommandParameter);
        }

        /// <summary>
        /// The user taps the date and time pickers of the row (0 Starting, 1 Ending) and picks.
        /// </summary>
        static void PickTime(Page page, int row, DateTime time)
        {
            // The nth DatePicker and the nth TimePicker in tree order make up row n.
            var date = Descendants(page).OfType<DatePicker>().ElementAt(row);
            var clock = Descendants(page).OfType<TimePicker>().ElementAt(row);
            // Each picker is marked focused, as a user tap would, before its value changes.
            date.SetValue(VisualElement.IsFocusedPropertyKey, true);
            date.Date = time.Date;
            clock.SetValue(VisualElement.IsFocusedPropertyKey, true);
            // Hours, minutes and seconds are kept; the date part comes from date.Date above.
            clock.Time = new TimeSpan(time.Hour, time.Minute, time.Second);
        }
    }
}
