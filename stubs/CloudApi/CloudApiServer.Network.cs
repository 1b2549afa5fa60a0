// Stands in for the cloud service's home-network endpoints: groups (with their pictures), devices,
// device keys for a MAC, device heartbeats and tamper events, and the router's settings (/settings,
// reached with a Basic key).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IO.Swagger.Model;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        void _MapNetwork()
        {
            _Map("GET", "/groups", call =>
            {
                var user = call.User();
                var accountId = call.Query("accountId");
                if (accountId != user.AccountId)
                    throw Fail(403, "Insufficient permissions");
                var groups = new Collection<CommonGroupResponse>();
                foreach (var group in Data.Groups.Where(g => g.AccountId == accountId))
                {
                    groups.Add(_GroupView(group));
                }
                return Json(groups);
            });

            _Map("POST", "/groups", call =>
            {
                var user = call.User();
                var request = call.Body<GroupCreateRequest>();
                if (request.AccountId != user.AccountId)
                    throw Fail(403, "Insufficient permissions");
                if (string.IsNullOrWhiteSpace(request.Name))
                    throw Fail(400, "A group needs a name");
                var group = new GroupRecord { Id = Data.NewId("grp"), AccountId = user.AccountId, Name = request.Name, Avatar = "" };
                Data.Groups.Add(group);
                return Json(_GroupView(group));
            });

            // One group, as a list of one (as the client reads it).
            _Map("GET", "/groups/{id}", call =>
            {
                var group = call.Group(call.Route("id"));
                return Json(new Collection<CommonGroupResponse> { _GroupView(group) });
            });

            // Renames the group and/or sets its picture address; members left out stay as they were.
            _Map("POST", "/groups/{id}", call =>
            {
                var group = call.Group(call.Route("id"));
                var request = call.Body<GroupUpdateRequest>();
                if (request.Name != null)
                {
                    if (string.IsNullOrWhiteSpace(request.Name))
                        throw Fail(400, "A group needs a name");
                    group.Name = request.Name;
                }
                if (request.Avatar != null)
                    group.Avatar = request.Avatar;
                return Ok();
            });

            // Deletes the group; its devices go to the Guest group.
            _Map("DELETE", "/groups/{id}", call =>
            {
                var group = call.Group(call.Route("id"));
                if (group.Default)
                    throw Fail(400, "The default group cannot be deleted");
                var guest = Data.DefaultGroup(group.AccountId);
                foreach (var device in Data.Devices.Where(d => d.GroupId == group.Id))
                {
                    device.GroupId = guest.Id;
                }
                Data.Groups.Remove(group);
                return Ok();
            });

            // A new picture for the group (multipart part "file"); it is then served under /avatars/.
            _Map("POST", "/groups/{id}/avatar", call =>
            {
                var group = call.Group(call.Route("id"));
                var file = call.Form == null ? null : (call.Form.Files.GetFile("file") ?? call.Form.Files.FirstOrDefault());
                if (file == null || file.Length == 0)
                    throw Fail(400, "An image file is required");
                if (file.Length > Data.AvatarMaxBytes)
                    throw Fail(413, "Image size limit exceeded");
                var bytes = new MemoryStream();
                using (var stream = file.OpenReadStream())
                {
                    stream.CopyTo(bytes);
                }
                string type = _ImageType(bytes.ToArray());
                var avatar = new AvatarRecord
                {
                    GroupId = group.Id,
                    FileName = group.Id + "-" + (Data.Avatars.Count + 1).ToString() + (type == "image/jpeg" ? ".jpg" : ".png"),
                    ContentType = type,
                    Bytes = bytes.ToArray()
                };
                Data.Avatars.Add(avatar);
                group.Avatar = call.Self + "/avatars/" + avatar.FileName;
                return Ok();
            });

            // Group pictures, for image views (no key, as an image address carries none).
            _Map("GET", "/avatars/{file}", call =>
            {
                var avatar = Data.Avatars.FirstOrDefault(a => a.FileName == call.Route("file"));
                if (avatar == null)
                    throw Fail(404, "No such picture");
                return Results.File(avatar.Bytes, avatar.ContentType);
            });

            // Changes a device; members left out (null) stay as they were.
            _Map("POST", "/devices/{id}", call =>
            {
                var user = call.User();
                var device = Data.Device(call.Route("id"));
                if (device == null || device.AccountId != user.AccountId)
                    throw Fail(404, "No such device");
                var request = call.Body<DeviceUpdateRequest>();
                if (request.GroupId != null)
                {
                    var group = Data.Group(request.GroupId);
                    if (group == null || group.AccountId != user.AccountId)
                        throw Fail(400, "No such group");
                    device.GroupId = group.Id;
                }
                if (request.Name != null)
                {
                    if (string.IsNullOrWhiteSpace(request.Name))
                        throw Fail(400, "A device needs a name");
                    device.Name = request.Name;
                }
                if (request.Enabled != null)
                    device.Enabled = request.Enabled.Value;
                if (request.Show != null)
                    device.Show = request.Show.Value;
                if (request.DoNotTrack != null)
                    device.DoNotTrack = request.DoNotTrack.Value;
                return Json(_DeviceView(device));
            });

            // A device key for this phone's MAC; a MAC the account has not seen becomes a new device in the Guest group.
            _Map("POST", "/authenticate/device", call =>
            {
                var user = call.User();
                var request = call.Body<DeviceAuthenticateRequest>();
                string mac = request.Macs == null ? null : _FormatMac(request.Macs.FirstOrDefault());
                if (mac == null)
                    throw Fail(400, "A MAC address (12 hex digits) is required");
                var device = Data.Devices.FirstOrDefault(d => d.AccountId == user.AccountId && _FormatMac(d.Mac) == mac);
                if (device == null)
                {
                    long now = Data.Now();
                    device = new DeviceRecord
                    {
                        Id = Data.NewId("dev"),
                        AccountId = user.AccountId,
                        GroupId = Data.DefaultGroup(user.AccountId)?.Id,
                        Name = "New Device",
                        Mac = mac,
                        LastSeen = now,
                        FirstSeen = now
                    };
                    Data.Devices.Add(device);
                }
                var issued = Data.DeviceKeys.FirstOrDefault(k => k.DeviceId == device.Id);
                if (issued == null)
                {
                    issued = new DeviceKeyRecord { Key = Data.NewKey("dkey"), DeviceId = device.Id, Mac = mac };
                    Data.DeviceKeys.Add(issued);
                }
                return Json(new DeviceAuthenticateResponse { ApiKey = issued.Key });
            });

            // The phone app says it is running (device key).
            _Map("POST", "/devices/heartbeat", call =>
            {
                var device = call.Device();
                var request = call.Body<DeviceHeartbeatRequest>();
                long now = Data.Now();
                Data.Heartbeats.Add(new HeartbeatRecord { DeviceId = device.Id, Uptime = request.Uptime, Version = request.Version, Time = now });
                device.LastSeen = now;
                device.ConnectedMobile = true;
                return Ok();
            });

            // An event from the phone app, such as a tamper notice (device key).
            _Map("POST", "/devices/event", call =>
            {
                var device = call.Device();
                var type = (string)call.Body<JObject>()["eventType"];
                if (string.IsNullOrEmpty(type))
                    throw Fail(400, "The event type is required");
                Data.DeviceEvents.Add(new DeviceEventRecord { DeviceId = device.Id, EventType = type, Time = Data.Now() });
                return Ok();
            });

            // The router's settings, grouped (Basic key).
            _Map("GET", "/settings", call =>
            {
                var router = _SettingsRouter(call);
                var groups = router.Settings.Select(s => s.GroupName).Distinct()
                    .Select(name => new Dictionary<string, string> { { "name", name } }).ToList();
                return Json(new Dictionary<string, object> { { "groups", groups }, { "settings", router.Settings } });
            });

            // Changes router settings: a list of {groupName, name, value}; nothing changes unless all are known.
            _Map("POST", "/settings", call =>
            {
                var router = _SettingsRouter(call);
                var changes = call.Body<List<RouterSettingRecord>>();
                var found = new List<RouterSettingRecord>();
                foreach (var change in changes)
                {
                    var setting = router.Settings.FirstOrDefault(s => s.Name == change.Name && s.GroupName == change.GroupName);
                    if (setting == null)
                        throw Fail(400, "Unknown setting " + change.GroupName + "/" + change.Name);
                    if (setting.Type == "boolean" && !(change.Value is bool))
                        throw Fail(400, "Setting " + change.Name + " takes true or false");
                    found.Add(setting);
                }
                for (int i = 0; i < changes.Count; i++)
                {
                    found[i].Value = changes[i].Value is JToken ? ((JToken)changes[i].Value).ToObject<object>() : changes[i].Value;
                }
                return Ok();
            });
        }

        RouterRecord _SettingsRouter(Call call)
        {
            var user = call.BasicUser();
            var account = Data.Account(user.AccountId);
            var router = account == null ? null : Data.Router(account.RouterId);
            if (router == null)
                throw Fail(404, "No router is paired to the account");
            return router;
        }

        /// <summary>
        /// "3c-22-fb-10-00-01" gives "3C:22:FB:10:00:01"; anything but 12 hex digits gives null.
        /// </summary>
        static string _FormatMac(string mac)
        {
            if (mac == null)
                return null;
            string digits = Regex.Replace(mac, "[^0-9A-Fa-f]", "").ToUpperInvariant();
            if (digits.Length != 12 || Regex.Replace(mac, "[0-9A-Fa-f:\\-. ]", "").Length != 0)
                return null;
            return string.Join(":", Enumerable.Range(0, 6).Select(i => digits.Substring(i * 2, 2)));
        }

        static string _ImageType(byte[] bytes)
        {
            if (bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xD8)
                return "image/jpeg";
            if (bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 0x50)
                return "image/png";
            return "application/octet-stream";
        }
    }
}
