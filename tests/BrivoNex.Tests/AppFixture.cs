using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BrivoNex.AndroidHost;
using BrivoNex.Droid;
using BrivoNex.Services;
using CloudApi;
using FreshMvvm;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoNex.Tests
{
    /// <summary>
    /// One stand-in cloud service for the whole run (the app's API configurations are static), on
    /// 127.0.0.1 with a free port; each test gets fresh data, a fresh phone and a fresh app.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public const string Email = "alex@household.test";
        public const string Password = "Tr0ub4dor-42";
        public const string UserKey = "ukey-household-alex";

        public static readonly string Seed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        public CloudApiServer Server { get; }

        /// <summary>
        /// Holds one data folder (BRIVONEX_DATA) per test.
        /// </summary>
        public string DataRoot { get; }

        public AppFixture()
        {
            DataRoot = Directory.CreateTempSubdirectory("brivonex-").FullName;
            Server = CloudApiServer.Build(Seed, "http://127.0.0.1:0");
            Server.StartAsync().GetAwaiter().GetResult();
            foreach (var name in new[] { "OverrideAPIBaseURL", "StaticURL", "PortalURL" })
            {
                BrivoNex.Helpers.Environment.variables[name] = Server.Address;
            }
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            try
            {
                Directory.Delete(DataRoot, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// Base of every job test: fresh server data, an empty phone, and helpers to start the app as
    /// the host does and to wait for what it shows.
    /// </summary>
    [Collection("App")]
    public abstract class AppTest
    {
        protected readonly AppFixture Fixture;

        protected AppTest(AppFixture fixture)
        {
            Fixture = fixture;
            // The previous test's app goes as a stopped process would: its pages stop (their timers
            // with them) and its tunnel stops; the work it left for the main thread is dropped below.
            // They stop on its main thread, so what they await goes to that queue and is dropped too.
            Xamarin.Forms.Forms.RunPending();
            ((IPageController)Application.Current?.MainPage)?.SendDisappearing();
            BrivoNex.TunnelManager.Stop();
            Android.OS.Looper.WaitForIdle();
            fixture.Server.Data = CloudData.Load(AppFixture.Seed);
            // An empty phone in a new process: a data folder of its own (what earlier apps still
            // write lands elsewhere), the app's statics as at a start, no VPN consent, and none of
            // the connectivity handlers that earlier apps left.
            System.Environment.SetEnvironmentVariable("BRIVONEX_DATA", Directory.CreateDirectory(Path.Combine(fixture.DataRoot, Guid.NewGuid().ToString("N"))).FullName);
            Android.App.Application.ResetProcess();
            foreach (var flag in new[] { typeof(App).GetField("setupIocCompleted", BindingFlags.NonPublic | BindingFlags.Static), typeof(App).GetField("setupIocUiCompleted", BindingFlags.NonPublic | BindingFlags.Static), typeof(JustSettings).GetField("legacyCheckDone", BindingFlags.NonPublic | BindingFlags.Static) })
            {
                flag.SetValue(null, false);
            }
            Android.Net.VpnService.ConsentGranted = false;
            Android.Net.VpnService.UserAcceptsConsent = true;
            typeof(Xamarin.Essentials.Connectivity).GetField(nameof(Xamarin.Essentials.Connectivity.ConnectivityChanged), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            lock (Acr.UserDialogs.UserDialogs.Shown)
            {
                Acr.UserDialogs.UserDialogs.Shown.Clear();
            }
            lock (Acr.UserDialogs.UserDialogs.Answers)
            {
                Acr.UserDialogs.UserDialogs.Answers.Clear();
            }
            Xamarin.Forms.Forms.RuntimePlatform = "Android";
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
        }

        protected CloudData Data => Fixture.Server.Data;

        /// <summary>
        /// The network drops: until the result is disposed, every call of the app to the cloud
        /// goes to a closed port of this machine and is refused.
        /// </summary>
        protected IDisposable CloudUnreachable()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var closed = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            SetCloudAddress(closed);
            return new Restore(() => SetCloudAddress(Fixture.Server.Address));
        }

        static void SetCloudAddress(string address)
        {
            BrivoNex.Helpers.Environment.variables["OverrideAPIBaseURL"] = address;
            var store = typeof(DataFactory).Assembly.GetType("BrivoNex.Services.ApiConfigStore");
            foreach (var name in new[] { "GetUnauthenticated", "GetUserAuthenticated", "GetDeviceAuthenticated" })
            {
                ((IO.Swagger.Client.Configuration)store.GetMethod(name).Invoke(null, null)).BasePath = address;
            }
        }

        sealed class Restore : IDisposable
        {
            readonly Action _undo;

            public Restore(Action undo)
            {
                _undo = undo;
            }

            public void Dispose()
            {
                _undo();
            }
        }

        /// <summary>
        /// Grants the household's account a paid-plan entitlement (the cloud stand-in starts with none).
        /// </summary>
        protected void Grant(string name, int value = 1)
        {
            lock (Data.Gate)
            {
                Data.Accounts.Single().Entitlements.Add(new IO.Swagger.Model.AccountsListResponseEntitlements { Name = name, Value = value });
            }
        }

        protected static ISessionService Session => FreshIOC.Container.Resolve<ISessionService>();

        /// <summary>
        /// Starts the app as the host does: MainActivity created, started and resumed.
        /// </summary>
        protected static MainActivity Start()
        {
            return Host.Start();
        }

        /// <summary>
        /// Starts the app with a signed-in household in Manage mode, its PIN set and locking off,
        /// so the Manage tabs open on the Dashboard.
        /// </summary>
        protected static MainActivity StartSignedIn()
        {
            App.SetupIOC(false);
            Session.SetStringValueByKey("UserAPIKey", AppFixture.UserKey);
            Session.SetStringValueByKey("UserChosenAppMode", "Manage");
            Session.SetStringValueByKey("UserManagementPIN", "1234");
            Session.SetStringValueByKey("AppLockingDisabled", "true");
            Session.SaveSession();
            return Start();
        }

        protected static Page Shown => Host.ShownPage();

        /// <summary>
        /// Waits until the condition holds (the app works on other threads), failing after ten seconds.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, string what)
        {
            if (!Xamarin.Forms.Forms.RunUntil(() => Safe(condition), TimeSpan.FromSeconds(10)))
            {
                Assert.Fail("timed out waiting for " + what + "; shown: " + Shown?.GetType().Name);
            }
        }

        /// <summary>
        /// The result of an app task, letting the main thread run meanwhile (a blocking wait on it
        /// would hold up the task's own continuations, as on a phone).
        /// </summary>
        protected static T Complete<T>(Task<T> task)
        {
            WaitFor(() => task.IsCompleted, "the task");
            return task.GetAwaiter().GetResult();
        }

        protected static void Complete(Task task)
        {
            WaitFor(() => task.IsCompleted, "the task");
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the shown page is of type T and returns it with its page model.
        /// </summary>
        protected static (T Page, TModel Model) WaitForPage<T, TModel>() where T : Page where TModel : FreshBasePageModel
        {
            WaitFor(() => Shown is T, typeof(T).Name);
            var page = (T)Shown;
            return (page, (TModel)page.BindingContext);
        }

        /// <summary>
        /// The element and every element below it.
        /// </summary>
        protected static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                foreach (var element in Descendants(child))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// The dialogs shown so far, as "Kind: title: message" lines.
        /// </summary>
        protected static string[] Dialogs
        {
            get
            {
                lock (Acr.UserDialogs.UserDialogs.Shown)
                {
                    return Acr.UserDialogs.UserDialogs.Shown.Select(d => d.Kind + ": " + d.Title + ": " + d.Message).ToArray();
                }
            }
        }

        static bool Safe(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
