// Stands in for Android.App of Mono.Android: activities, the Application, services,
// notifications and pending intents, with the lifecycle driven by the host as Android would.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        OneShot = 0x40000000
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string RoundIcon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public global::Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }

        public global::Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>
    /// Marks the app's Application class, which the phone creates before anything else of the app.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }

        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    /// <summary>
    /// The app's Application. The phone makes one per process, on first need: the app's class
    /// marked [Application] if it has one.
    /// </summary>
    public class Application : ContextWrapper
    {
        /// <summary>
        /// The application context (the app's Application).
        /// </summary>
        public static Context Context
        {
            get { return global::Android.AndroidProcess.Application; }
        }

        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// For the host: ends the app's process as Android may, keeping its data folder. The next
        /// use makes a new Application and reads the preferences from their files again, and the
        /// main thread's work that the old process left is dropped. Running services and the
        /// static state of the app's own classes are not touched.
        /// </summary>
        public static void ResetProcess()
        {
            global::Android.AndroidProcess.Reset();
            global::Xamarin.Forms.MainThread.NewProcess();
        }
    }

    /// <summary>
    /// An activity. Android calls the lifecycle methods; here the host does, through the Perform
    /// methods (PerformCreate, PerformStart, PerformResume, PerformPause, PerformStop,
    /// PerformActivityResult), and presses the back button with OnBackPressed.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        private readonly List<Intent> _startedActivities = new List<Intent>();

        public Application Application
        {
            get { return global::Android.AndroidProcess.Application; }
        }

        /// <summary>
        /// The intents of the other activities this one started (the VPN consent dialog excepted),
        /// for the host.
        /// </summary>
        public IReadOnlyList<Intent> StartedActivities
        {
            get
            {
                lock (_startedActivities)
                {
                    return _startedActivities.ToList();
                }
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// The back button. Unless the activity handles it, the app goes to the background, as
        /// back on the root activity does: the activity is paused, then stopped.
        /// </summary>
        public virtual void OnBackPressed()
        {
            OnPause();
            OnStop();
        }

        /// <summary>
        /// The VPN consent intent (VpnService.Prepare) shows the consent dialog: the user answers
        /// as VpnService.UserAcceptsConsent says and the result comes back through
        /// OnActivityResult on the main looper. Other activities are only recorded.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            if (global::Android.Net.VpnService.IsConsentRequest(intent))
            {
                var result = global::Android.Net.VpnService.AskConsent();
                Looper.Post(() => OnActivityResult(requestCode, result, null));
                return;
            }
            lock (_startedActivities)
            {
                _startedActivities.Add(intent);
            }
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
        }

        public void PerformResume()
        {
            OnResume();
        }

        public void PerformPause()
        {
            OnPause();
        }

        public void PerformStop()
        {
            OnStop();
        }

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }

    /// <summary>
    /// A service of the app. Started services run one instance per class: the first start creates
    /// it (OnCreate), every start calls OnStartCommand; StopSelf destroys it (OnDestroy). All of
    /// this runs on the main looper, as on Android.
    /// </summary>
    public class Service : ContextWrapper
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service>();
        private static int _startId;

        /// <summary>
        /// The services that are running, for the host.
        /// </summary>
        public static IReadOnlyList<Service> Running
        {
            get
            {
                lock (_lock)
                {
                    return _running.Values.ToList();
                }
            }
        }

        /// <summary>
        /// The notification that the service shows while in the foreground, or null.
        /// </summary>
        public Notification ForegroundNotification { get; private set; }

        public int ForegroundId { get; private set; }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            ForegroundNotification = notification;
            NotificationManager.Instance.Notify(id, notification);
        }

        public void StopSelf()
        {
            Looper.Post(() =>
            {
                lock (_lock)
                {
                    Service current;
                    if (!_running.TryGetValue(GetType(), out current) || current != this)
                    {
                        return;
                    }
                    _running.Remove(GetType());
                }
                if (ForegroundNotification != null)
                {
                    NotificationManager.Instance.Cancel(ForegroundId);
                    ForegroundNotification = null;
                }
                OnDestroy();
            });
        }

        internal static ComponentName Post(Intent intent, bool foreground)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                return null;
            }
            Looper.Post(() =>
            {
                Service service;
                bool created = false;
                int startId;
                lock (_lock)
                {
                    if (!_running.TryGetValue(type, out service))
                    {
                        service = (Service)Activator.CreateInstance(type, true);
                        _running[type] = service;
                        created = true;
                    }
                    startId = ++_startId;
                }
                if (created)
                {
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, startId);
            });
            return new ComponentName(global::Android.AndroidProcess.PackageName, type.FullName);
        }
    }

    /// <summary>
    /// A notification as NotificationCompat.Builder made it.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        public string ChannelId { get; internal set; }

        public int SmallIcon { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public bool Ongoing { get; internal set; }

        public override string ToString()
        {
            return (ContentTitle == null ? "" : ContentTitle + ": ") + ContentText;
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    /// <summary>
    /// The phone's notification shade: channels, the notifications shown, and every one posted.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();
        private readonly List<Notification> _posted = new List<Notification>();

        private NotificationManager()
        {
        }

        /// <summary>
        /// The channels created, by id.
        /// </summary>
        public IReadOnlyDictionary<string, NotificationChannel> Channels
        {
            get
            {
                lock (this)
                {
                    return new Dictionary<string, NotificationChannel>(_channels);
                }
            }
        }

        /// <summary>
        /// The notifications now shown, by id.
        /// </summary>
        public IReadOnlyDictionary<int, Notification> Active
        {
            get
            {
                lock (this)
                {
                    return new Dictionary<int, Notification>(_active);
                }
            }
        }

        /// <summary>
        /// Every notification posted, in order.
        /// </summary>
        public IReadOnlyList<Notification> Posted
        {
            get
            {
                lock (this)
                {
                    return _posted.ToList();
                }
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (this)
            {
                _active[id] = notification;
                _posted.Add(notification);
            }
            Console.WriteLine("[notification " + id + "] " + notification);
        }

        public void Cancel(int id)
        {
            lock (this)
            {
                _active.Remove(id);
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (this)
            {
                NotificationChannel channel;
                return _channels.TryGetValue(channelId, out channel) ? channel : null;
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (this)
            {
                _channels[channel.Id] = channel;
            }
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(int requestCode, Intent intent)
        {
            RequestCode = requestCode;
            Intent = intent;
        }

        public int RequestCode { get; }

        /// <summary>
        /// The activity intent that a tap on the notification would start.
        /// </summary>
        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(requestCode, intent);
        }
    }
}
