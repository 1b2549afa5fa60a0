// Stands in for the cloud service's account endpoints: the account and its router (pairing by
// code), speed tests that the service asks the router to run, speed test settings, and support
// tickets with their messages.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IO.Swagger.Model;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        /// <summary>
        /// Seconds a requested test runs when the request names no duration.
        /// </summary>
        const int DefaultTestDuration = 15;

        /// <summary>
        /// Tickets or messages per page when the request names no limit.
        /// </summary>
        const int DefaultTicketPage = 10;

        void _MapAccounts()
        {
            _Map("GET", "/accounts/{accountId}", call =>
            {
                var account = call.Account(call.Route("accountId"));
                var router = Data.Router(account.RouterId);
                return Json(new AccountsListResponse
                {
                    Id = account.Id,
                    Router = router == null ? null : new AccountsListResponseRouter
                    {
                        Capabilities = router.Capabilities,
                        Connected = router.Connected
                    },
                    Entitlements = account.Entitlements
                });
            });

            // Pairs the router with this pairing code to the account.
            _Map("POST", "/accounts/{accountId}", call =>
            {
                var account = call.Account(call.Route("accountId"));
                var request = call.Body<AccountUpdateRequest>();
                if (string.IsNullOrEmpty(request.PairingCode))
                    throw Fail(400, "A pairing code is required");
                var router = _RouterByCode(request.PairingCode);
                var owner = Data.Accounts.FirstOrDefault(a => a.RouterId == router.Id);
                if (owner != null && owner != account)
                    throw Fail(409, "This hardware is already paired to another account");
                account.RouterId = router.Id;
                return Ok();
            });

            // Finds a router by its pairing code: status 1 free (or already this account's), 2 paired elsewhere.
            _Map("GET", "/routers/activation/{pairingCode}", call =>
            {
                var user = call.User();
                var router = _RouterByCode(call.Route("pairingCode"));
                var owner = Data.Accounts.FirstOrDefault(a => a.RouterId == router.Id);
                return Json(new InlineResponse2005
                {
                    Status = owner != null && owner.Id != user.AccountId ? InlineResponse2005.StatusEnum._2 : InlineResponse2005.StatusEnum._1
                });
            });

            _Map("GET", "/accounts/{accountId}/perftests", call =>
            {
                var account = call.Account(call.Route("accountId"));
                int? before = call.QueryInt("before");
                int? after = call.QueryInt("after");
                _CompleteTests(account);
                var data = new Collection<PerftestResponse>();
                foreach (var test in Data.Perftests.Where(t => t.AccountId == account.Id
                    && (before == null || t.CreationTime < before) && (after == null || t.CreationTime > after)).OrderBy(t => t.CreationTime))
                {
                    data.Add(new PerftestResponse
                    {
                        Type = test.Type,
                        Status = test.Status,
                        CreationType = test.CreationType,
                        CreationTime = test.CreationTime,
                        EndTime = test.EndTime,
                        Duration = test.Duration,
                        Result = test.Result
                    });
                }
                return Json(new AccountsPerftestListResponse { Data = data });
            });

            // Asks the account's router for a speed test.
            _Map("POST", "/accounts/{accountId}/perftests", call =>
            {
                var account = call.Account(call.Route("accountId"));
                var request = call.Body<AccountPerftestRequest>();
                if (request.Type == null)
                    throw Fail(400, "The test type is required");
                var router = Data.Router(account.RouterId);
                if (router == null)
                    throw Fail(409, "No router is paired to the account");
                if (!router.Capabilities.Contains("perftest"))
                    throw Fail(409, "The router cannot run speed tests");
                if (!router.Connected)
                    throw Fail(409, "The router is offline");
                Data.Perftests.Add(new PerftestRecord
                {
                    Id = Data.NewId("pt"),
                    AccountId = account.Id,
                    Type = request.Type.Value,
                    Status = PerftestStatus.In_progress,
                    CreationType = PerftestResponse.CreationTypeEnum.MANUAL,
                    CreationTime = Data.Now(),
                    Duration = request.Duration ?? DefaultTestDuration
                });
                _CompleteTests(account);
                return Ok();
            });

            _Map("GET", "/accounts/{accountId}/perftests/settings", call =>
            {
                var account = call.Account(call.Route("accountId"));
                if (account.PerftestSettings == null)
                    throw Fail(404, "No speed test settings");
                return Json(account.PerftestSettings);
            });

            // Keeps the settings; members left out (null) stay as they were.
            _Map("POST", "/accounts/{accountId}/perftests/settings", call =>
            {
                var account = call.Account(call.Route("accountId"));
                var change = call.Body<AccountsPerftestSettings>();
                if (account.PerftestSettings == null)
                    account.PerftestSettings = new AccountsPerftestSettings();
                var settings = account.PerftestSettings;
                if (change.Expectations != null)
                {
                    if (settings.Expectations == null)
                        settings.Expectations = new AccountsPerftestSettingsExpectations();
                    settings.Expectations.Upload = change.Expectations.Upload ?? settings.Expectations.Upload;
                    settings.Expectations.Download = change.Expectations.Download ?? settings.Expectations.Download;
                }
                if (change.Scheduling != null)
                {
                    if (settings.Scheduling == null)
                        settings.Scheduling = new AccountsPerftestSettingsScheduling();
                    settings.Scheduling.Upload = _MergeSchedule(settings.Scheduling.Upload, change.Scheduling.Upload);
                    settings.Scheduling.Download = _MergeSchedule(settings.Scheduling.Download, change.Scheduling.Download);
                    var latency = change.Scheduling.Latency;
                    if (latency != null)
                    {
                        var kept = settings.Scheduling.Latency ?? new AccountsPerftestSettingsSchedulingLatency();
                        kept.Interval = latency.Interval ?? kept.Interval;
                        kept.Offset = latency.Offset ?? kept.Offset;
                        kept.DelayLoadUp = latency.DelayLoadUp ?? kept.DelayLoadUp;
                        kept.DelayLoadDown = latency.DelayLoadDown ?? kept.DelayLoadDown;
                        settings.Scheduling.Latency = kept;
                    }
                }
                return Ok();
            });

            // Tickets, newest first, a page at a time.
            _Map("GET", "/accounts/{accountId}/tickets", call =>
            {
                var account = call.Account(call.Route("accountId"));
                var ordered = Data.Tickets.Where(t => t.AccountId == account.Id)
                    .OrderByDescending(t => t.CreatedAt).ThenBy(t => t.Id).ToList();
                string lastKey;
                var page = _Page(ordered, t => t.Id, call.Query("startKey"), _Limit(call, DefaultTicketPage), out lastKey);
                var data = new Collection<TicketOverview>();
                foreach (var ticket in page)
                {
                    data.Add(new TicketOverview { Id = ticket.Id, Status = ticket.Status, CreatedAt = (int)ticket.CreatedAt, Subject = ticket.Subject });
                }
                return Json(new InlineResponse200 { Data = data, HasMore = lastKey != null, LastEvaluatedKey = lastKey });
            });

            // Opens a ticket; its body is the first message.
            _Map("POST", "/accounts/{accountId}/tickets", call =>
            {
                var account = call.Account(call.Route("accountId"));
                var user = call.User();
                var request = call.Body<TicketCreationRequest>();
                if (string.IsNullOrWhiteSpace(request.Subject) || string.IsNullOrWhiteSpace(request.Body))
                    throw Fail(400, "Subject and body are required");
                long now = Data.Now();
                var ticket = new TicketRecord { Id = Data.NewId("tkt"), AccountId = account.Id, Subject = request.Subject, Status = TicketStatus.OPEN, CreatedAt = now };
                ticket.Messages.Add(new MessageRecord { Id = Data.NewId("msg"), Sender = user.Email, Body = request.Body, CreatedAt = now });
                Data.Tickets.Add(ticket);
                return Json(new InlineResponse201());
            });

            // A ticket's messages, newest first, a page at a time.
            _Map("GET", "/accounts/{accountId}/tickets/{ticketId}", call =>
            {
                var ticket = _Ticket(call);
                var ordered = ticket.Messages.OrderByDescending(m => m.CreatedAt).ThenBy(m => m.Id).ToList();
                string lastKey;
                var page = _Page(ordered, m => m.Id, call.Query("startKey"), _Limit(call, DefaultTicketPage), out lastKey);
                var data = new Collection<TicketMessage>();
                foreach (var message in page)
                {
                    data.Add(new TicketMessage { Id = message.Id, CreatedAt = (int)message.CreatedAt, Sender = message.Sender, Body = message.Body });
                }
                return Json(new TicketDetailPage
                {
                    Messages = new TicketDetailPageMessages { Data = data, HasMore = lastKey != null, LastEvaluatedKey = lastKey }
                });
            });

            _Map("POST", "/accounts/{accountId}/tickets/{ticketId}", call =>
            {
                var ticket = _Ticket(call);
                var user = call.User();
                var request = call.Body<TicketReplyCreationRequest>();
                if (string.IsNullOrWhiteSpace(request.Body))
                    throw Fail(400, "A reply needs a body");
                ticket.Messages.Add(new MessageRecord { Id = Data.NewId("msg"), Sender = user.Email, Body = request.Body, CreatedAt = Data.Now() });
                return Json(new InlineResponse2011());
            });
        }

        RouterRecord _RouterByCode(string pairingCode)
        {
            var router = Data.Routers.FirstOrDefault(r => r.PairingCode == pairingCode);
            if (router == null)
                throw Fail(404, "Invalid pairing code");
            return router;
        }

        TicketRecord _Ticket(Call call)
        {
            var account = call.Account(call.Route("accountId"));
            var ticket = Data.Tickets.FirstOrDefault(t => t.Id == call.Route("ticketId") && t.AccountId == account.Id);
            if (ticket == null)
                throw Fail(404, "No such ticket");
            return ticket;
        }

        /// <summary>
        /// The router finishes the account's requested tests once their time has passed, with the
        /// line speeds the seed gives it.
        /// </summary>
        void _CompleteTests(AccountRecord account)
        {
            var router = Data.Router(account.RouterId);
            if (router == null)
                return;
            long now = Data.Now();
            foreach (var test in Data.Perftests.Where(t => t.AccountId == account.Id && t.Status == PerftestStatus.In_progress))
            {
                if (now < test.CreationTime + router.TestSeconds)
                    continue;
                test.Status = PerftestStatus.DONE;
                test.EndTime = test.CreationTime + router.TestSeconds;
                switch (test.Type)
                {
                    case PerftestType.DOWNLOAD:
                        test.Result = router.Download;
                        break;
                    case PerftestType.UPLOAD:
                        test.Result = router.Upload;
                        break;
                    default:
                        test.Result = router.Latency;
                        break;
                }
            }
        }

        static AccountsPerftestSettingsSchedulingUpload _MergeSchedule(AccountsPerftestSettingsSchedulingUpload kept, AccountsPerftestSettingsSchedulingUpload change)
        {
            if (change == null)
                return kept;
            if (kept == null)
                kept = new AccountsPerftestSettingsSchedulingUpload();
            kept.Interval = change.Interval ?? kept.Interval;
            kept.Offset = change.Offset ?? kept.Offset;
            kept.Duration = change.Duration ?? kept.Duration;
            kept.DelayLoadUp = change.DelayLoadUp ?? kept.DelayLoadUp;
            kept.DelayLoadDown = change.DelayLoadDown ?? kept.DelayLoadDown;
            return kept;
        }

        static int _Limit(Call call, int defaultLimit)
        {
            int limit = call.QueryInt("limit") ?? defaultLimit;
            if (limit < 1)
                throw Fail(400, "limit must be at least 1");
            return limit;
        }

        /// <summary>
        /// The items after startKey, at most limit of them. lastKey is the key of the page's last
        /// item while more items follow, else null.
        /// </summary>
        static List<T> _Page<T>(List<T> ordered, Func<T, string> key, string startKey, int limit, out string lastKey)
        {
            int start = 0;
            if (startKey != null)
            {
                int at = ordered.FindIndex(item => key(item) == startKey);
                if (at < 0)
                    throw Fail(400, "Unknown startKey");
                start = at + 1;
            }
            var page = ordered.Skip(start).Take(limit).ToList();
            lastKey = start + page.Count < ordered.Count ? key(page[page.Count - 1]) : null;
            return page;
        }
    }
}
