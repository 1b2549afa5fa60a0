// Stands in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: the
// app's contexts, intents, broadcast receivers, package information and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    /// <summary>
    /// The app's view of the phone. Every context of the app shares one process: its application,
    /// data folder, preferences, services and system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";

        private global::Android.Content.Res.Resources.Theme _theme;

        public string PackageName
        {
            get { return AndroidProcess.PackageName; }
        }

        public global::Android.Content.PM.ApplicationInfo ApplicationInfo
        {
            get { return new global::Android.Content.PM.ApplicationInfo(AndroidProcess.DataDir); }
        }

        public global::Android.Content.Res.AssetManager Assets
        {
            get { return global::Android.Content.Res.AssetManager.Instance; }
        }

        public global::Android.Content.Res.Resources.Theme Theme
        {
            get { return _theme ?? (_theme = new global::Android.Content.Res.Resources.Theme()); }
        }

        /// <summary>
        /// One store per name for the whole process, kept in DataDir/shared_prefs/NAME.xml.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferencesStore.Open(name);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService:
                    return global::Android.Net.Wifi.WifiManager.Instance;
                default:
                    return null;
            }
        }

        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass)
        {
            if (serviceClass.Type == typeof(global::Android.App.NotificationManager))
            {
                return global::Android.App.NotificationManager.Instance;
            }
            return null;
        }

        /// <summary>
        /// As on Android, the service is not run at once: its creation and start are posted to the
        /// main looper (Android.OS.Looper.WaitForIdle waits for them).
        /// </summary>
        public ComponentName StartService(Intent service)
        {
            return global::Android.App.Service.Post(service, false);
        }

        public ComponentName StartForegroundService(Intent service)
        {
            return global::Android.App.Service.Post(service, true);
        }

        /// <summary>
        /// Delivers the intent to every receiver of the app whose IntentFilter lists its action,
        /// on the main looper. The host sends the system's broadcasts this way too, e.g.
        /// new Intent(Intent.ActionBootCompleted).
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            BroadcastReceiver.Deliver(intent);
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        /// <summary>
        /// The theme resource last set (SetTheme).
        /// </summary>
        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }
    }

    /// <summary>
    /// Names a component of the app (what StartService returns).
    /// </summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Java.Lang.Class cls)
            : this(packageContext, cls.Type)
        {
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        /// <summary>
        /// The activity or service of the app that this intent starts, or null.
        /// </summary>
        public Type ComponentType { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        internal static void Deliver(Intent intent)
        {
            foreach (var receiverType in _ReceiversOf(intent.Action))
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(receiverType, true);
                global::Android.OS.Looper.Post(() => receiver.OnReceive(global::Android.App.Application.Context, intent));
            }
        }

        private static IEnumerable<Type> _ReceiversOf(string action)
        {
            foreach (var type in AndroidProcess.AppTypes())
            {
                if (!typeof(BroadcastReceiver).IsAssignableFrom(type) || type.IsAbstract)
                {
                    continue;
                }
                var enabled = type.GetCustomAttribute<BroadcastReceiverAttribute>();
                if (enabled != null && !enabled.Enabled)
                {
                    continue;
                }
                var filters = type.GetCustomAttributes<global::Android.App.IntentFilterAttribute>();
                if (filters.Any(filter => filter.Actions.Contains(action)))
                {
                    yield return type;
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// A named key/value store of the app. Every handle on one name shares the same values.
    /// </summary>
    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    /// <summary>
    /// Buffers changes until Commit; Clear is applied before the puts and removals, as on Android.
    /// </summary>
    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor Clear();

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor PutString(string key, string value);

        /// <summary>
        /// Not called by the app; the host seeds preferences with it (e.g. the old app's).
        /// </summary>
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        FullSensor = 10
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        internal ApplicationInfo(string dataDir)
        {
            DataDir = dataDir;
        }

        /// <summary>
        /// The app's data folder: BRIVONEX_DATA when set, else a folder named after the package
        /// under the user's local application data folder. It exists once read.
        /// </summary>
        public string DataDir { get; }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's assets: the files of the Assets folder beside the binaries.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        private AssetManager()
        {
        }

        /// <summary>
        /// The folder that holds the assets.
        /// </summary>
        public static string Folder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Assets"); }
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(Folder, fileName));
        }
    }

    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// The app's theme: resolves the framework attributes that the app reads.
        /// </summary>
        public class Theme : Java.Lang.Object
        {
            /// <summary>
            /// The drawable that the theme gives to selectableItemBackground.
            /// </summary>
            public const int SelectableItemBackgroundDrawable = 0x0108030e;

            public bool ResolveAttribute(int resid, global::Android.Util.TypedValue outValue, bool resolveRefs)
            {
                if (resid == global::Android.Resource.Attribute.SelectableItemBackground)
                {
                    outValue.ResourceId = SelectableItemBackgroundDrawable;
                    return true;
                }
                return false;
            }
        }
    }
}
