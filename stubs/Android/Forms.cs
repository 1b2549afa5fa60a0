// Stands in for the Xamarin.Forms part of Xamarin.Forms.Platform.Android: Forms.Init, which puts
// the headless platform under the served Xamarin.Forms core (platform services, system styles,
// the dialogs of Page.DisplayAlert / DisplayActionSheet, the registration of renderers, effects
// and dependencies), and ExportRendererAttribute.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        private static readonly object _dialogSubscriber = new object();
        private static readonly List<Uri> _openedUris = new List<Uri>();

        /// <summary>
        /// What Device.RuntimePlatform reports: "Android" unless a test sets another.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Device.Android;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The addresses that Device.OpenUri was asked to open, in order.
        /// </summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get
            {
                lock (_openedUris)
                {
                    return _openedUris.ToList();
                }
            }
        }

        /// <summary>
        /// Whether the app asked to quit.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// For the host, on the main thread: runs the work handed to the main thread (from other
        /// threads, timers and the continuations of awaits begun on it) until none is left.
        /// </summary>
        public static void RunPending()
        {
            MainThread.RunPending();
        }

        /// <summary>
        /// For the host, on the main thread: runs the main thread's work until the condition holds
        /// or the time is up; returns whether it holds.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            return MainThread.RunUntil(condition, timeout);
        }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            MainThread.Bind();
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            _LoadAppAssemblies();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            MessagingCenter.Unsubscribe<Page, AlertArguments>(_dialogSubscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(_dialogSubscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(_dialogSubscriber, Page.AlertSignalName, _ShowAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_dialogSubscriber, Page.ActionSheetSignalName, _ShowActionSheet);
            IsInitialized = true;
        }

        /// <summary>
        /// Loads the assemblies that the app is built from (those built against Xamarin.Forms and
        /// what they reference, as a phone has them all in the app's package), so that the
        /// registration finds their renderers, effects and dependencies (e.g. the XAML loader's).
        /// </summary>
        private static void _LoadAppAssemblies()
        {
            var seen = new HashSet<string>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(_IsFormsAssembly));
            while (pending.Count > 0)
            {
                foreach (var name in pending.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(name.Name) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard" || name.Name == "mscorlib")
                    {
                        continue;
                    }
                    try
                    {
                        var assembly = Assembly.Load(name);
                        if (_IsFormsAssembly(assembly))
                        {
                            pending.Enqueue(assembly);
                        }
                    }
                    catch (Exception)
                    {
                        // Not in the app's package: nothing of it can be registered.
                    }
                }
            }
        }

        private static bool _IsFormsAssembly(Assembly assembly)
        {
            return !assembly.IsDynamic && assembly.GetReferencedAssemblies().Any(name => name.Name == "Xamarin.Forms.Core");
        }

        internal static void RecordOpenedUri(Uri uri)
        {
            lock (_openedUris)
            {
                _openedUris.Add(uri);
            }
            Console.WriteLine("[open uri] " + uri);
        }

        /// <summary>
        /// Recorded like the other dialogs; a two-button alert takes the next queued answer (true
        /// when it is the accept text), else it is cancelled.
        /// </summary>
        private static void _ShowAlert(Page sender, AlertArguments arguments)
        {
            Acr.UserDialogs.UserDialogs.Record("alert", arguments.Title, arguments.Message);
            if (arguments.Accept == null)
            {
                arguments.SetResult(false);
                return;
            }
            var answer = Acr.UserDialogs.UserDialogs.NextAnswer(arguments.Cancel);
            arguments.SetResult(answer == arguments.Accept);
        }

        /// <summary>
        /// Recorded with its buttons (comma-separated) as the message; takes the next queued answer,
        /// else the cancel text.
        /// </summary>
        private static void _ShowActionSheet(Page sender, ActionSheetArguments arguments)
        {
            var buttons = new List<string>();
            if (arguments.Destruction != null)
            {
                buttons.Add(arguments.Destruction);
            }
            buttons.AddRange(arguments.Buttons ?? Enumerable.Empty<string>());
            Acr.UserDialogs.UserDialogs.Record("actionsheet", arguments.Title, string.Join(", ", buttons));
            arguments.SetResult(Acr.UserDialogs.UserDialogs.NextAnswer(arguments.Cancel));
        }

        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HashSet<Timer> _timers = new HashSet<Timer>();

            public bool IsInvokeRequired
            {
                get { return !MainThread.IsCurrent; }
            }

            public OSAppTheme RequestedTheme
            {
                get { return OSAppTheme.Light; }
            }

            public string RuntimePlatform
            {
                get { return Forms.RuntimePlatform; }
            }

            /// <summary>
            /// On the main thread the action runs at once; from another thread it waits in the
            /// main thread's queue.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action)
            {
                if (MainThread.IsCurrent)
                {
                    action();
                }
                else
                {
                    MainThread.Post(action);
                }
            }

            public Ticker CreateTicker()
            {
                return new TimerTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic).ToArray();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                    return string.Concat(hash.Select(part => part.ToString("x2")));
                }
            }

            /// <summary>
            /// The phone's text sizes, in scaled pixels.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro:
                        return 10;
                    case NamedSize.Small:
                        return 14;
                    case NamedSize.Medium:
                        return 17;
                    case NamedSize.Large:
                        return 22;
                    case NamedSize.Body:
                        return 16;
                    case NamedSize.Header:
                        return 96;
                    case NamedSize.Title:
                        return 24;
                    case NamedSize.Subtitle:
                        return 16;
                    case NamedSize.Caption:
                        return 12;
                    default:
                        return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                    var memory = new MemoryStream();
                    await response.Content.CopyToAsync(memory).ConfigureAwait(false);
                    memory.Position = 0;
                    return memory;
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new AppStorage(Path.Combine(global::Android.AndroidProcess.DataDir, "files"));
            }

            public void OpenUriAction(Uri uri)
            {
                RecordOpenedUri(uri);
            }

            /// <summary>
            /// Calls the callback every interval, on the main thread of the process that started
            /// the timer, until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                var process = MainThread.Process;
                timer = new Timer(state => process.Enqueue(() =>
                {
                    bool again;
                    try
                    {
                        again = callback();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Timer callback failed: " + e);
                        again = false;
                    }
                    lock (_timers)
                    {
                        if (again && _timers.Contains(timer))
                        {
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        }
                        else
                        {
                            _timers.Remove(timer);
                            timer.Dispose();
                        }
                    }
                }));
                lock (_timers)
                {
                    _timers.Add(timer);
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
            }

            public void QuitApplication()
            {
                QuitRequested = true;
            }

            /// <summary>
            /// Nothing is drawn, so native views take no room.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(Size.Zero);
            }
        }

        /// <summary>
        /// The animation clock: about 60 ticks a second while animations run.
        /// </summary>
        private sealed class TimerTicker : Ticker
        {
            private readonly Timer _timer;

            public TimerTicker()
            {
                _timer = new Timer(state => MainThread.Post(() => SendSignals(16)));
            }

            protected override void EnableTimer()
            {
                _timer.Change(16, 16);
            }

            protected override void DisableTimer()
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// A phone of 1080 x 1920 pixels at 2.625 pixels per unit.
        /// </summary>
        private sealed class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize
            {
                get { return new Size(1080, 1920); }
            }

            public override Size ScaledScreenSize
            {
                get { return new Size(1080 / ScalingFactor, 1920 / ScalingFactor); }
            }

            public override double ScalingFactor
            {
                get { return 2.625; }
            }
        }

        /// <summary>
        /// The platform's text styles (Device.Styles).
        /// </summary>
        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                resources[Device.Styles.TitleStyleKey] = _LabelStyle(24);
                resources[Device.Styles.SubtitleStyleKey] = _LabelStyle(16);
                resources[Device.Styles.BodyStyleKey] = _LabelStyle(16);
                resources[Device.Styles.CaptionStyleKey] = _LabelStyle(12);
                resources[Device.Styles.ListItemTextStyleKey] = _LabelStyle(16);
                resources[Device.Styles.ListItemDetailTextStyleKey] = _LabelStyle(14);
                return resources;
            }

            private static Style _LabelStyle(double fontSize)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
                return style;
            }
        }

        /// <summary>
        /// The app's own file store, a folder of its data folder.
        /// </summary>
        private sealed class AppStorage : IIsolatedStorageFile
        {
            private readonly string _root;

            public AppStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(_root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(_root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(_root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access, share));
            }
        }
    }
    /// <summary>
    /// The phone's main thread: the thread that ran Forms.Init, or that runs its work. Work handed
    /// to it from other threads (BeginInvokeOnMainThread, timers, the continuations of awaits begun
    /// on it) waits in the process's queue until the host lets the main thread run it
    /// (Forms.RunPending / RunUntil), as Android's main looper runs its messages. A new process
    /// (Application.ResetProcess) starts with a new queue: what the old one still held, or what
    /// its work posts later, is never run.
    /// </summary>
    internal sealed class MainThread : SynchronizationContext
    {
        private static MainThread _process = new MainThread();
        private static Thread _thread;
        private readonly Queue<Action> _queue = new Queue<Action>();

        internal static bool IsCurrent
        {
            get { return Thread.CurrentThread == _thread; }
        }

        /// <summary>
        /// Makes the calling thread the main thread, with the process's context for its awaits.
        /// </summary>
        internal static void Bind()
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(_process);
        }

        /// <summary>
        /// The queue of the running process.
        /// </summary>
        internal static MainThread Process
        {
            get { return _process; }
        }

        internal static void NewProcess()
        {
            _process = new MainThread();
        }

        internal static void Post(Action action)
        {
            _process.Enqueue(action);
        }

        internal static void RunPending()
        {
            Bind();
            var process = _process;
            while (true)
            {
                Action action;
                lock (process._queue)
                {
                    if (process._queue.Count == 0)
                    {
                        return;
                    }
                    action = process._queue.Dequeue();
                }
                action();
            }
        }

        internal static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                var process = _process;
                lock (process._queue)
                {
                    if (process._queue.Count == 0)
                    {
                        Monitor.Wait(process._queue, left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
                    }
                }
            }
        }

        internal void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            Enqueue(() => callback(state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent && this == _process)
            {
                callback(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try
                    {
                        callback(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
