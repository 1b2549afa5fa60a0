// Stands in for the data of the cloud service that the app talks to: users, accounts, routers,
// groups, devices, visits, bandwidth, speed tests and tickets, held in memory and loaded from a seed
// JSON file. Times in the seed are relative to the start ("minutesAgo", "hoursAgo", "daysAgo").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IO.Swagger.Model;
using Newtonsoft.Json;

namespace CloudApi
{
    /// <summary>
    /// Everything the service knows. Handlers hold the lock on Gate while they read or change it; a
    /// test that reads the lists while the server runs should do the same.
    /// </summary>
    public class CloudData
    {
        /// <summary>
        /// Lock taken by every request.
        /// </summary>
        [JsonIgnore]
        public readonly object Gate = new object();

        /// <summary>
        /// Start of the data (epoch seconds). Relative seed times count back from here.
        /// </summary>
        [JsonIgnore]
        public long StartTime { get; set; }

        /// <summary>
        /// Address of the web portal that SSO links are built from. Empty: the server's own address.
        /// </summary>
        [JsonProperty("portalUrl")]
        public string PortalUrl { get; set; }

        /// <summary>
        /// Largest group avatar accepted, in bytes.
        /// </summary>
        [JsonProperty("avatarMaxBytes")]
        public long AvatarMaxBytes { get; set; } = 1048576;

        [JsonProperty("users")]
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();

        [JsonProperty("organizations")]
        public List<OrganizationRecord> Organizations { get; set; } = new List<OrganizationRecord>();

        [JsonProperty("accounts")]
        public List<AccountRecord> Accounts { get; set; } = new List<AccountRecord>();

        [JsonProperty("routers")]
        public List<RouterRecord> Routers { get; set; } = new List<RouterRecord>();

        [JsonProperty("groups")]
        public List<GroupRecord> Groups { get; set; } = new List<GroupRecord>();

        [JsonProperty("devices")]
        public List<DeviceRecord> Devices { get; set; } = new List<DeviceRecord>();

        [JsonProperty("categories")]
        public List<CategoriesListResponse> Categories { get; set; } = new List<CategoriesListResponse>();

        /// <summary>
        /// Site details by domain name.
        /// </summary>
        [JsonProperty("domains")]
        public Dictionary<string, DomainGetResponse> Domains { get; set; } = new Dictionary<string, DomainGetResponse>();

        [JsonProperty("visits")]
        public List<VisitRecord> Visits { get; set; } = new List<VisitRecord>();

        /// <summary>
        /// Traffic of each device, from which the routers' bandwidth reports are made.
        /// </summary>
        [JsonProperty("bandwidth")]
        public List<BandwidthRecord> Bandwidth { get; set; } = new List<BandwidthRecord>();

        /// <summary>
        /// Speed tests, done or asked for.
        /// </summary>
        [JsonProperty("perftests")]
        public List<PerftestRecord> Perftests { get; set; } = new List<PerftestRecord>();

        [JsonProperty("tickets")]
        public List<TicketRecord> Tickets { get; set; } = new List<TicketRecord>();

        /// <summary>
        /// Device keys issued for MAC addresses.
        /// </summary>
        [JsonProperty("deviceKeys")]
        public List<DeviceKeyRecord> DeviceKeys { get; set; } = new List<DeviceKeyRecord>();

        /// <summary>
        /// Heartbeats received from devices (recorded at run time).
        /// </summary>
        [JsonIgnore]
        public List<HeartbeatRecord> Heartbeats { get; } = new List<HeartbeatRecord>();

        /// <summary>
        /// Events (tamper notices) received from devices (recorded at run time).
        /// </summary>
        [JsonIgnore]
        public List<DeviceEventRecord> DeviceEvents { get; } = new List<DeviceEventRecord>();

        /// <summary>
        /// Group pictures uploaded (recorded at run time).
        /// </summary>
        [JsonIgnore]
        public List<AvatarRecord> Avatars { get; } = new List<AvatarRecord>();

        /// <summary>
        /// SSO links handed out (recorded at run time).
        /// </summary>
        [JsonIgnore]
        public List<SsoRecord> SsoRedirects { get; } = new List<SsoRecord>();

        /// <summary>
        /// Reads a seed and turns its relative times into epoch seconds counted back from now.
        /// </summary>
        public static CloudData Load(string seedJson)
        {
            var data = JsonConvert.DeserializeObject<CloudData>(seedJson, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            data.StartTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            data.Domains = new Dictionary<string, DomainGetResponse>(data.Domains ?? new Dictionary<string, DomainGetResponse>(), StringComparer.OrdinalIgnoreCase);
            foreach (var user in data.Users)
            {
                if (string.IsNullOrEmpty(user.ApiKey))
                    user.ApiKey = data.NewKey("ukey");
            }
            foreach (var device in data.Devices)
            {
                if (device.LastSeenMinutesAgo.HasValue)
                    device.LastSeen = data.Ago(device.LastSeenMinutesAgo.Value * 60);
                if (device.FirstSeenDaysAgo.HasValue)
                    device.FirstSeen = data.Ago(device.FirstSeenDaysAgo.Value * 86400);
            }
            foreach (var visit in data.Visits)
            {
                if (visit.MinutesAgo.HasValue)
                    visit.Time = data.Ago(visit.MinutesAgo.Value * 60);
                if (string.IsNullOrEmpty(visit.Id))
                    visit.Id = data.NewId("v");
            }
            foreach (var rate in data.Bandwidth)
            {
                if (rate.Hours.HasValue)
                    rate.Since = data.Ago(rate.Hours.Value * 3600);
            }
            foreach (var test in data.Perftests)
            {
                if (test.HoursAgo.HasValue)
                {
                    test.CreationTime = data.Ago(test.HoursAgo.Value * 3600);
                    if (test.Status == PerftestStatus.DONE && test.EndTime == null)
                        test.EndTime = test.CreationTime + (test.Duration ?? 0);
                }
                if (string.IsNullOrEmpty(test.Id))
                    test.Id = data.NewId("pt");
            }
            foreach (var ticket in data.Tickets)
            {
                if (ticket.HoursAgo.HasValue)
                    ticket.CreatedAt = data.Ago(ticket.HoursAgo.Value * 3600);
                foreach (var message in ticket.Messages)
                {
                    if (message.HoursAgo.HasValue)
                        message.CreatedAt = data.Ago(message.HoursAgo.Value * 3600);
                    if (string.IsNullOrEmpty(message.Id))
                        message.Id = data.NewId("msg");
                }
            }
            return data;
        }

        /// <summary>
        /// Now, in epoch seconds.
        /// </summary>
        public long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        long Ago(double seconds)
        {
            return StartTime - (long)Math.Round(seconds);
        }

        /// <summary>
        /// A new id such as "grp-1f0c9a2e".
        /// </summary>
        public string NewId(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// A new secret key.
        /// </summary>
        public string NewKey(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N");
        }

        public UserRecord UserByKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            return Users.FirstOrDefault(u => u.ApiKey == key);
        }

        public AccountRecord Account(string id)
        {
            return Accounts.FirstOrDefault(a => a.Id == id);
        }

        public RouterRecord Router(string id)
        {
            return id == null ? null : Routers.FirstOrDefault(r => r.Id == id);
        }

        public GroupRecord Group(string id)
        {
            return Groups.FirstOrDefault(g => g.Id == id);
        }

        public DeviceRecord Device(string id)
        {
            return Devices.FirstOrDefault(d => d.Id == id);
        }

        /// <summary>
        /// The account's default (Guest) group, where devices without another group live.
        /// </summary>
        public GroupRecord DefaultGroup(string accountId)
        {
            return Groups.FirstOrDefault(g => g.AccountId == accountId && g.Default)
                ?? Groups.FirstOrDefault(g => g.AccountId == accountId);
        }
    }

    public class UserRecord
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// The key sign-in returns and X-API-KEY must carry (made at load when the seed has none).
        /// </summary>
        [JsonProperty("apiKey")]
        public string ApiKey { get; set; }

        /// <summary>
        /// Seconds the key is said to stay valid.
        /// </summary>
        [JsonProperty("apiKeyLifetime")]
        public long ApiKeyLifetime { get; set; } = 2592000;

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }
    }

    public class OrganizationRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Path of the SSO page on the portal; empty means the organisation offers no SSO.
        /// </summary>
        [JsonProperty("ssoPath")]
        public string SsoPath { get; set; }

        [JsonProperty("plugins")]
        public Collection<PluginType> Plugins { get; set; } = new Collection<PluginType>();
    }

    public class AccountRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The router paired to the account, or null. A router belongs to the account that names it here.
        /// </summary>
        [JsonProperty("routerId")]
        public string RouterId { get; set; }

        /// <summary>
        /// What the account has paid for. Never read from a seed and set by no endpoint: it starts
        /// empty (no paid plan), and only code that holds the server in-process (a test) adds to it.
        /// </summary>
        [JsonIgnore]
        public Collection<AccountsListResponseEntitlements> Entitlements { get; set; } = new Collection<AccountsListResponseEntitlements>();

        /// <summary>
        /// Expected speeds and test schedule; null until set.
        /// </summary>
        [JsonProperty("perftestSettings")]
        public AccountsPerftestSettings PerftestSettings { get; set; }
    }

    public class RouterRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The 15-digit code the router shows for pairing.
        /// </summary>
        [JsonProperty("pairingCode")]
        public string PairingCode { get; set; }

        [JsonProperty("capabilities")]
        public Collection<string> Capabilities { get; set; } = new Collection<string>();

        [JsonProperty("connected")]
        public bool Connected { get; set; } = true;

        /// <summary>
        /// Line speeds a speed test measures: download and upload in bytes per second, latency in ms.
        /// </summary>
        [JsonProperty("download")]
        public int Download { get; set; }

        [JsonProperty("upload")]
        public int Upload { get; set; }

        [JsonProperty("latency")]
        public int Latency { get; set; }

        /// <summary>
        /// Seconds a requested speed test takes before its result is there.
        /// </summary>
        [JsonProperty("testSeconds")]
        public int TestSeconds { get; set; }

        /// <summary>
        /// The router's settings, served by /settings.
        /// </summary>
        [JsonProperty("settings")]
        public List<RouterSettingRecord> Settings { get; set; } = new List<RouterSettingRecord>();
    }

    /// <summary>
    /// One router setting, in the JSON shape of /settings.
    /// </summary>
    public class RouterSettingRecord
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("pattern")]
        public string Pattern { get; set; }

        [JsonProperty("enum")]
        public Collection<string> Enum { get; set; }

        [JsonProperty("min")]
        public int? Min { get; set; }

        [JsonProperty("max")]
        public int? Max { get; set; }
    }

    public class GroupRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Picture address, or empty.
        /// </summary>
        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// The Guest group: it cannot be deleted and takes the devices of deleted groups.
        /// </summary>
        [JsonProperty("default")]
        public bool Default { get; set; }
    }

    public class DeviceRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mac")]
        public string Mac { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("ips")]
        public string Ips { get; set; }

        [JsonProperty("connected")]
        public bool Connected { get; set; }

        /// <summary>
        /// Connected through the phone app (Protect).
        /// </summary>
        [JsonProperty("connectedMobile")]
        public bool ConnectedMobile { get; set; }

        /// <summary>
        /// False while the device's internet is paused.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// False while the device is hidden.
        /// </summary>
        [JsonProperty("show")]
        public bool Show { get; set; } = true;

        [JsonProperty("autoShow")]
        public bool AutoShow { get; set; } = true;

        [JsonProperty("doNotTrack")]
        public bool DoNotTrack { get; set; }

        [JsonProperty("lastSeenMinutesAgo")]
        public double? LastSeenMinutesAgo { get; set; }

        /// <summary>
        /// Last heartbeat (epoch seconds).
        /// </summary>
        [JsonProperty("lastSeen")]
        public long LastSeen { get; set; }

        [JsonProperty("firstSeenDaysAgo")]
        public double? FirstSeenDaysAgo { get; set; }

        /// <summary>
        /// First seen (epoch seconds).
        /// </summary>
        [JsonProperty("firstSeen")]
        public long FirstSeen { get; set; }
    }

    public class VisitRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("minutesAgo")]
        public double? MinutesAgo { get; set; }

        /// <summary>
        /// Time of the visit (epoch seconds).
        /// </summary>
        [JsonProperty("time")]
        public long Time { get; set; }

        /// <summary>
        /// Background traffic (ads, trackers, updates) rather than a page the user opened.
        /// </summary>
        [JsonProperty("noise")]
        public bool Noise { get; set; }

        /// <summary>
        /// False when a limit blocked the visit.
        /// </summary>
        [JsonProperty("allowed")]
        public bool Allowed { get; set; } = true;

        [JsonProperty("suspicious")]
        public bool Suspicious { get; set; }

        /// <summary>
        /// Name of the limit that applied, if any.
        /// </summary>
        [JsonProperty("limit")]
        public string Limit { get; set; }
    }

    /// <summary>
    /// A device's traffic: constant rates (bytes per second) from Since on.
    /// </summary>
    public class BandwidthRecord
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("download")]
        public long Download { get; set; }

        [JsonProperty("upload")]
        public long Upload { get; set; }

        /// <summary>
        /// Hours of history before the start.
        /// </summary>
        [JsonProperty("hours")]
        public double? Hours { get; set; }

        /// <summary>
        /// Start of the traffic (epoch seconds).
        /// </summary>
        [JsonProperty("since")]
        public long Since { get; set; }
    }

    public class PerftestRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("type")]
        public PerftestType Type { get; set; }

        [JsonProperty("status")]
        public PerftestStatus Status { get; set; } = PerftestStatus.DONE;

        [JsonProperty("creationType")]
        public PerftestResponse.CreationTypeEnum CreationType { get; set; } = PerftestResponse.CreationTypeEnum.SCHEDULED;

        [JsonProperty("hoursAgo")]
        public double? HoursAgo { get; set; }

        /// <summary>
        /// Asked for at (epoch seconds).
        /// </summary>
        [JsonProperty("creationTime")]
        public long CreationTime { get; set; }

        /// <summary>
        /// Finished at (epoch seconds), or null while in progress.
        /// </summary>
        [JsonProperty("endTime")]
        public long? EndTime { get; set; }

        /// <summary>
        /// Seconds the test ran.
        /// </summary>
        [JsonProperty("duration")]
        public int? Duration { get; set; }

        /// <summary>
        /// Bytes per second, or ms for latency; null while in progress.
        /// </summary>
        [JsonProperty("result")]
        public int? Result { get; set; }
    }

    public class TicketRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accountId")]
        public string AccountId { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("status")]
        public TicketStatus Status { get; set; } = TicketStatus.OPEN;

        [JsonProperty("hoursAgo")]
        public double? HoursAgo { get; set; }

        /// <summary>
        /// Opened at (epoch seconds).
        /// </summary>
        [JsonProperty("createdAt")]
        public long CreatedAt { get; set; }

        [JsonProperty("messages")]
        public List<MessageRecord> Messages { get; set; } = new List<MessageRecord>();
    }

    public class MessageRecord
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("sender")]
        public string Sender { get; set; }

        /// <summary>
        /// Plain text or HTML.
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("hoursAgo")]
        public double? HoursAgo { get; set; }

        /// <summary>
        /// Sent at (epoch seconds).
        /// </summary>
        [JsonProperty("createdAt")]
        public long CreatedAt { get; set; }
    }

    public class DeviceKeyRecord
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("mac")]
        public string Mac { get; set; }
    }

    public class HeartbeatRecord
    {
        public string DeviceId { get; set; }
        public int? Uptime { get; set; }
        public string Version { get; set; }
        public long Time { get; set; }
    }

    public class DeviceEventRecord
    {
        public string DeviceId { get; set; }
        public string EventType { get; set; }
        public long Time { get; set; }
    }

    public class AvatarRecord
    {
        public string GroupId { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Bytes { get; set; }
    }

    public class SsoRecord
    {
        public string OrganizationId { get; set; }
        public string AccountId { get; set; }
        public string Action { get; set; }
        public string Url { get; set; }
    }
}
