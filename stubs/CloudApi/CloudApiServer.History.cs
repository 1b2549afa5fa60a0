// Stands in for the cloud service's history endpoints: visits (filtered and paged with a
// last-evaluated key), categories, site details, and the routers' bandwidth reports per channel and
// time window.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using IO.Swagger.Model;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        /// <summary>
        /// Visits or bandwidth points per page when the request names no limit.
        /// </summary>
        const int DefaultHistoryPage = 100;

        void _MapHistory()
        {
            // Visits of the account's devices, newest page first. Each page lists its visits oldest
            // first; lastEvaluatedKey is null on the last page. noise=true leaves noise out,
            // noise=false keeps it; type is "blocked" or "suspicious".
            _Map("GET", "/visits", call =>
            {
                var user = call.User();
                string categoryId = call.Query("categoryId");
                string deviceId = call.Query("deviceId");
                string domain = call.Query("domain");
                string groupId = call.Query("groupId");
                string type = call.Query("type");
                string noise = call.Query("noise");
                double? before = call.QuerySeconds("before");
                double? after = call.QuerySeconds("after");
                int limit = _Limit(call, DefaultHistoryPage);
                if (type != null && type != "blocked" && type != "suspicious")
                    throw Fail(400, "type must be blocked or suspicious");
                if (noise != null && noise != "true" && noise != "false")
                    throw Fail(400, "noise must be true or false");
                var devices = Data.Devices.Where(d => d.AccountId == user.AccountId).ToDictionary(d => d.Id);
                var matching = Data.Visits.Where(v => devices.ContainsKey(v.DeviceId)
                        && (deviceId == null || v.DeviceId == deviceId)
                        && (groupId == null || devices[v.DeviceId].GroupId == groupId)
                        && (categoryId == null || v.CategoryId == categoryId)
                        && (domain == null || (v.Domain ?? "").IndexOf(domain, StringComparison.OrdinalIgnoreCase) >= 0)
                        && (type != "blocked" || !v.Allowed)
                        && (type != "suspicious" || v.Suspicious)
                        && (noise != "true" || !v.Noise)
                        && (before == null || v.Time < before)
                        && (after == null || v.Time > after))
                    .OrderByDescending(v => v.Time).ThenBy(v => v.Id).ToList();
                string lastKey;
                var page = _Page(matching, v => v.Id, call.Query("startKey"), limit, out lastKey);
                page.Reverse();
                var visits = new Collection<VisitsListResponseVisits>();
                foreach (var visit in page)
                {
                    var device = devices[visit.DeviceId];
                    visits.Add(new VisitsListResponseVisits
                    {
                        DomainName = visit.Domain,
                        CreatedAt = visit.Time.ToString(CultureInfo.InvariantCulture),
                        DeviceName = device.Name,
                        GroupName = Data.Group(device.GroupId)?.Name,
                        LimitName = visit.Limit,
                        Noise = visit.Noise,
                        Allowed = visit.Allowed,
                        Suspicious = visit.Suspicious,
                        DeviceDisabled = !device.Enabled
                    });
                }
                return Json(new VisitsListResponse { Visits = visits, LastEvaluatedKey = lastKey });
            });

            _Map("GET", "/categories", call =>
            {
                call.User();
                return Json(new Collection<CategoriesListResponse>(Data.Categories.ToList()));
            });

            _Map("GET", "/domains/{domainName}", call =>
            {
                call.User();
                DomainGetResponse details;
                if (!Data.Domains.TryGetValue(call.Route("domainName") ?? "", out details))
                    throw Fail(404, "No details for this site");
                return Json(details);
            });

            // Bandwidth reports of the account's devices in (after, before], newest first: the
            // "summary" channel in 15-second periods, "detailed" in 5-minute periods, each with the
            // devices' shares. hasMore and lastEvaluatedKey (a period end) lead to the next page.
            _Map("GET", "/accounts/{accountId}/bandwidth/{channel}", call =>
            {
                var account = call.Account(call.Route("accountId"));
                string channel = call.Route("channel");
                long period;
                if (channel == "summary")
                    period = 15;
                else if (channel == "detailed")
                    period = 300;
                else
                    throw Fail(400, "channel must be summary or detailed");
                int? before = call.QueryInt("before");
                int? after = call.QueryInt("after");
                string deviceId = call.Query("deviceId");
                string groupId = call.Query("groupId");
                string startKey = call.Query("startKey");
                int limit = _Limit(call, DefaultHistoryPage);

                var devices = Data.Devices.Where(d => d.AccountId == account.Id).ToDictionary(d => d.Id);
                var rates = Data.Bandwidth.Where(r => devices.ContainsKey(r.DeviceId)
                    && (deviceId == null || r.DeviceId == deviceId)
                    && (groupId == null || devices[r.DeviceId].GroupId == groupId)).ToList();

                long newest = Math.Min(before ?? long.MaxValue, Data.Now());
                if (startKey != null)
                {
                    long key;
                    if (!long.TryParse(startKey, NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                        throw Fail(400, "Unknown startKey");
                    newest = Math.Min(newest, key - period);
                }
                newest -= ((newest % period) + period) % period;
                long oldest = after ?? long.MinValue;
                long earliest = rates.Count == 0 ? long.MaxValue : rates.Min(r => r.Since);

                var data = new Collection<InlineResponse2001Data>();
                bool more = false;
                for (long end = newest; end > oldest && end - period >= earliest; end -= period)
                {
                    if (data.Count == limit)
                    {
                        more = true;
                        break;
                    }
                    var point = new InlineResponse2001Data { PeriodEnd = end, DownloadConsumed = 0, UploadConsumed = 0, Devices = new Collection<InlineResponse2001Devices>() };
                    foreach (var rate in rates.Where(r => r.Since <= end - period))
                    {
                        point.Devices.Add(new InlineResponse2001Devices
                        {
                            DeviceId = rate.DeviceId,
                            DownloadConsumed = rate.Download * period,
                            UploadConsumed = rate.Upload * period
                        });
                        point.DownloadConsumed += rate.Download * period;
                        point.UploadConsumed += rate.Upload * period;
                    }
                    data.Add(point);
                }
                return Json(new InlineResponse2001
                {
                    Data = data,
                    HasMore = more,
                    LastEvaluatedKey = more ? data[data.Count - 1].PeriodEnd.Value.ToString(CultureInfo.InvariantCulture) : null
                });
            });
        }
    }
}
