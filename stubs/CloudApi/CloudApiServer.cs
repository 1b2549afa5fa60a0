// Stands in for the cloud service that the app talks to (and that commands the routers): an ASP.NET
// Core minimal API over the in-memory CloudData. This file builds the server and holds what every
// endpoint shares (keys, JSON in and out, errors); the endpoints are in the CloudApiServer.*.cs files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IO.Swagger.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CloudApi
{
    /// <summary>
    /// The server: build it from a seed, start it, read Address and Data.
    /// </summary>
    public partial class CloudApiServer
    {
        /// <summary>
        /// Header that carries a user or device key.
        /// </summary>
        public const string ApiKeyHeader = "X-API-KEY";

        static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };

        /// <summary>
        /// The ASP.NET Core application.
        /// </summary>
        public WebApplication App { get; }

        /// <summary>
        /// The data the endpoints work on; a test may put fresh data in its place.
        /// </summary>
        public CloudData Data { get; set; }

        CloudApiServer(WebApplication app, CloudData data)
        {
            App = app;
            Data = data;
        }

        /// <summary>
        /// Builds the server from a seed JSON text, to listen on url (e.g. http://127.0.0.1:0).
        /// </summary>
        public static CloudApiServer Build(string seedJson, string url)
        {
            var data = CloudData.Load(seedJson);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(CloudApiServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var server = new CloudApiServer(builder.Build(), data);
            server._MapUsers();
            server._MapAccounts();
            server._MapNetwork();
            server._MapHistory();
            return server;
        }

        /// <summary>
        /// The address the server listens on (after StartAsync), e.g. http://127.0.0.1:41234.
        /// </summary>
        public string Address
        {
            get { return App.Urls.FirstOrDefault(); }
        }

        public Task StartAsync()
        {
            return App.StartAsync();
        }

        public async Task StopAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }

        /// <summary>
        /// Maps one endpoint. The body is read first; the handler then runs under the data lock.
        /// </summary>
        void _Map(string method, string pattern, Func<Call, IResult> handler)
        {
            App.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            {
                var call = new Call(this, context);
                if (context.Request.HasFormContentType)
                {
                    call.Form = await context.Request.ReadFormAsync();
                }
                else
                {
                    using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
                    {
                        call.BodyText = await reader.ReadToEndAsync();
                    }
                }
                try
                {
                    lock (Data.Gate)
                    {
                        return handler(call);
                    }
                }
                catch (CloudError e)
                {
                    return Error(e.Status, e.Message);
                }
            });
        }

        /// <summary>
        /// A JSON answer, written with Newtonsoft.Json so the names are the IO.Swagger models' names.
        /// </summary>
        static IResult Json(object value, int status = 200)
        {
            return Results.Content(JsonConvert.SerializeObject(value, _jsonSettings), "application/json", Encoding.UTF8, status);
        }

        static IResult Error(int status, string message)
        {
            return Json(new Dictionary<string, string> { { "message", message } }, status);
        }

        static IResult Ok()
        {
            return Json(new Dictionary<string, string>());
        }

        static CloudError Fail(int status, string message)
        {
            return new CloudError(status, message);
        }

        /// <summary>
        /// Epoch seconds as ISO-8601 (UTC).
        /// </summary>
        static string Iso(long epochSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(epochSeconds).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }

        /// <summary>
        /// The portal's address: the seed's portalUrl, else this server's own address.
        /// </summary>
        string _Portal(Call call)
        {
            if (!string.IsNullOrEmpty(Data.PortalUrl))
                return Data.PortalUrl.TrimEnd('/');
            return call.Self;
        }

        CommonGroupResponseDevices _DeviceView(DeviceRecord device)
        {
            return new CommonGroupResponseDevices
            {
                Id = device.Id,
                Name = device.Name,
                Connected = device.Connected,
                ConnectedMobile = device.ConnectedMobile,
                Enabled = device.Enabled,
                Show = device.Show,
                AutoShow = device.AutoShow,
                DoNotTrack = device.DoNotTrack,
                LastHeartbeat = Iso(device.LastSeen),
                CreatedAt = Iso(device.FirstSeen),
                Mac = device.Mac,
                Hostname = device.Hostname,
                Vendor = device.Vendor,
                Ips = device.Ips
            };
        }

        CommonGroupResponse _GroupView(GroupRecord group)
        {
            var devices = new System.Collections.ObjectModel.Collection<CommonGroupResponseDevices>();
            foreach (var device in Data.Devices.Where(d => d.GroupId == group.Id))
            {
                devices.Add(_DeviceView(device));
            }
            return new CommonGroupResponse
            {
                Id = group.Id,
                Name = group.Name,
                Devices = devices,
                Styles = new CommonGroupResponseStyles { Avatar = group.Avatar ?? "" },
                Default = group.Default
            };
        }

        /// <summary>
        /// An error answer, thrown from inside a handler.
        /// </summary>
        class CloudError : Exception
        {
            public int Status { get; }

            public CloudError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        /// <summary>
        /// One request as the handlers see it.
        /// </summary>
        class Call
        {
            readonly CloudApiServer _server;

            public HttpContext Context { get; }

            public string BodyText { get; set; }

            public IFormCollection Form { get; set; }

            public Call(CloudApiServer server, HttpContext context)
            {
                _server = server;
                Context = context;
            }

            /// <summary>
            /// This server's own address as the client reached it.
            /// </summary>
            public string Self
            {
                get { return Context.Request.Scheme + "://" + Context.Request.Host.Value; }
            }

            public string Route(string name)
            {
                return Context.Request.RouteValues[name] as string;
            }

            /// <summary>
            /// A query parameter, or null when absent or empty.
            /// </summary>
            public string Query(string name)
            {
                var values = Context.Request.Query[name];
                if (values.Count == 0 || string.IsNullOrEmpty(values[0]))
                    return null;
                return values[0];
            }

            public int? QueryInt(string name)
            {
                var text = Query(name);
                if (text == null)
                    return null;
                int value;
                if (!int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
                    throw Fail(400, "Query parameter " + name + " must be a whole number");
                return value;
            }

            /// <summary>
            /// A number of seconds; the decimal point may be written as '.' or ','.
            /// </summary>
            public double? QuerySeconds(string name)
            {
                var text = Query(name);
                if (text == null)
                    return null;
                double value;
                if (!double.TryParse(text.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                    throw Fail(400, "Query parameter " + name + " must be a number of seconds");
                return value;
            }

            /// <summary>
            /// The JSON body read as T.
            /// </summary>
            public T Body<T>()
            {
                if (string.IsNullOrWhiteSpace(BodyText))
                    throw Fail(400, "A JSON body is required");
                try
                {
                    var body = JsonConvert.DeserializeObject<T>(BodyText, _jsonSettings);
                    if (body == null)
                        throw Fail(400, "A JSON body is required");
                    return body;
                }
                catch (JsonException e)
                {
                    throw Fail(400, "The body is not valid JSON: " + e.Message);
                }
            }

            /// <summary>
            /// The user whose key X-API-KEY carries.
            /// </summary>
            public UserRecord User()
            {
                var user = _server.Data.UserByKey(Context.Request.Headers[ApiKeyHeader].ToString());
                if (user == null)
                    throw Fail(401, "Unauthorized: a valid user key is required in " + ApiKeyHeader);
                return user;
            }

            /// <summary>
            /// The user whose key the Basic Authorization header carries (Base64 of the key).
            /// </summary>
            public UserRecord BasicUser()
            {
                string header = Context.Request.Headers["Authorization"].ToString();
                UserRecord user = null;
                if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        user = _server.Data.UserByKey(Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())));
                    }
                    catch (FormatException)
                    {
                    }
                }
                if (user == null)
                    throw Fail(401, "Unauthorized: a valid Basic key is required");
                return user;
            }

            /// <summary>
            /// The device whose key X-API-KEY carries.
            /// </summary>
            public DeviceRecord Device()
            {
                string key = Context.Request.Headers[ApiKeyHeader].ToString();
                var issued = string.IsNullOrEmpty(key) ? null : _server.Data.DeviceKeys.FirstOrDefault(k => k.Key == key);
                var device = issued == null ? null : _server.Data.Device(issued.DeviceId);
                if (device == null)
                    throw Fail(401, "Unauthorized: a valid device key is required in " + ApiKeyHeader);
                return device;
            }

            /// <summary>
            /// The signed-in user's own account; another account is refused.
            /// </summary>
            public AccountRecord Account(string accountId)
            {
                var user = User();
                if (accountId != user.AccountId)
                    throw Fail(403, "Insufficient permissions");
                var account = _server.Data.Account(accountId);
                if (account == null)
                    throw Fail(404, "No such account");
                return account;
            }

            /// <summary>
            /// A group of the signed-in user's account.
            /// </summary>
            public GroupRecord Group(string id)
            {
                var user = User();
                var group = _server.Data.Group(id);
                if (group == null || group.AccountId != user.AccountId)
                    throw Fail(404, "No such group");
                return group;
            }
        }
    }
}
