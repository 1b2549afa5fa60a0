// Stands in for the app's Android process: the Application object that Android creates before
// any other part of the app, the package name and the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android
{
    internal static class AndroidProcess
    {
        /// <summary>
        /// The environment variable that names the app's data folder (shared with the MonkeyCache
        /// stand-in, which keeps its cache in a folder under the same base).
        /// </summary>
        internal const string DataSetting = "BRIVONEX_DATA";

        private static readonly object _lock = new object();
        private static global::Android.App.Application _application;
        private static string _packageName;

        /// <summary>
        /// The app's Application: an instance of the app's class marked [Application], else a plain
        /// one; created, and its OnCreate run, on first use.
        /// </summary>
        internal static global::Android.App.Application Application
        {
            get
            {
                lock (_lock)
                {
                    if (_application != null)
                    {
                        return _application;
                    }
                    var type = AppTypes().FirstOrDefault(candidate =>
                        typeof(global::Android.App.Application).IsAssignableFrom(candidate)
                        && !candidate.IsAbstract
                        && candidate.GetCustomAttribute<global::Android.App.ApplicationAttribute>() != null);
                    _packageName = type?.Namespace?.ToLowerInvariant() ?? "app";
                    _application = type == null
                        ? new global::Android.App.Application()
                        : (global::Android.App.Application)Activator.CreateInstance(type, true);
                    // Set before OnCreate, which may already ask for the application context.
                    _application.OnCreate();
                    return _application;
                }
            }
        }

        /// <summary>
        /// The namespace of the app's Application class in lower case (e.g. "brivonex.droid").
        /// </summary>
        internal static string PackageName
        {
            get
            {
                var application = Application;
                return _packageName;
            }
        }

        /// <summary>
        /// BRIVONEX_DATA when set, else LocalApplicationData/PACKAGE; worked out on each call and
        /// created when missing.
        /// </summary>
        internal static string DataDir
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(DataSetting);
                if (string.IsNullOrEmpty(folder))
                {
                    var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(baseFolder))
                    {
                        baseFolder = Path.GetTempPath();
                    }
                    folder = Path.Combine(baseFolder, PackageName);
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Forgets the Application and what the process holds in memory, as when Android ends the
        /// app's process; what is in the data folder stays.
        /// </summary>
        internal static void Reset()
        {
            lock (_lock)
            {
                _application = null;
                _packageName = null;
            }
            global::Android.Content.SharedPreferencesStore.Forget();
        }

        /// <summary>
        /// The types of the loaded assemblies built against this phone (the app's).
        /// </summary>
        internal static IEnumerable<Type> AppTypes()
        {
            var self = typeof(AndroidProcess).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == self || assembly.IsDynamic
                    || !assembly.GetReferencedAssemblies().Any(name => name.Name == self.GetName().Name))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(type => type != null).ToArray();
                }
                foreach (var type in types)
                {
                    yield return type;
                }
            }
        }
    }
}

namespace Android.Content
{
    /// <summary>
    /// The app's preference stores: one per name for the whole process, each kept in
    /// DataDir/shared_prefs/NAME.xml in Android's format, read when the process first opens it
    /// and written on every Commit.
    /// </summary>
    internal sealed class SharedPreferencesStore
    {
        private static readonly Dictionary<string, SharedPreferencesStore> _stores = new Dictionary<string, SharedPreferencesStore>();

        private readonly string _path;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private SharedPreferencesStore(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (var element in System.Xml.Linq.XDocument.Load(path).Root.Elements())
                {
                    var key = (string)element.Attribute("name");
                    if (element.Name.LocalName == "boolean")
                    {
                        _values[key] = (bool)element.Attribute("value");
                    }
                    else if (element.Name.LocalName == "string")
                    {
                        _values[key] = element.Value;
                    }
                }
            }
        }

        internal static ISharedPreferences Open(string name)
        {
            var path = Path.Combine(global::Android.AndroidProcess.DataDir, "shared_prefs", name + ".xml");
            lock (_stores)
            {
                SharedPreferencesStore store;
                if (!_stores.TryGetValue(path, out store))
                {
                    store = new SharedPreferencesStore(path);
                    _stores[path] = store;
                }
                return new Handle(store);
            }
        }

        internal static void Forget()
        {
            lock (_stores)
            {
                _stores.Clear();
            }
        }

        private T _Get<T>(string key, T defValue)
        {
            lock (this)
            {
                object value;
                if (!_values.TryGetValue(key, out value))
                {
                    return defValue;
                }
                if (!(value is T))
                {
                    // Android throws ClassCastException when a key holds another type.
                    throw new InvalidCastException("The preference " + key + " is not a " + typeof(T).Name + ".");
                }
                return (T)value;
            }
        }

        private void _Commit(bool clear, List<KeyValuePair<string, object>> changes)
        {
            lock (this)
            {
                if (clear)
                {
                    _values.Clear();
                }
                foreach (var change in changes)
                {
                    // A null value removes the key.
                    if (change.Value == null)
                    {
                        _values.Remove(change.Key);
                    }
                    else
                    {
                        _values[change.Key] = change.Value;
                    }
                }
                var map = new System.Xml.Linq.XElement("map");
                foreach (var pair in _values)
                {
                    if (pair.Value is bool flag)
                    {
                        map.Add(new System.Xml.Linq.XElement("boolean", new System.Xml.Linq.XAttribute("name", pair.Key), new System.Xml.Linq.XAttribute("value", flag ? "true" : "false")));
                    }
                    else
                    {
                        map.Add(new System.Xml.Linq.XElement("string", new System.Xml.Linq.XAttribute("name", pair.Key), (string)pair.Value));
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var temporary = _path + ".tmp";
                using (var writer = new StreamWriter(temporary, false, new System.Text.UTF8Encoding(false)))
                {
                    new System.Xml.Linq.XDocument(new System.Xml.Linq.XDeclaration("1.0", "utf-8", "yes"), map).Save(writer);
                }
                File.Move(temporary, _path, true);
            }
        }

        private sealed class Handle : ISharedPreferences
        {
            private readonly SharedPreferencesStore _store;

            public Handle(SharedPreferencesStore store)
            {
                _store = store;
            }

            public string GetString(string key, string defValue)
            {
                return _store._Get(key, defValue);
            }

            public bool GetBoolean(string key, bool defValue)
            {
                return _store._Get(key, defValue);
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(_store);
            }

            /// <summary>
            /// Closes this handle only; the values stay with the store.
            /// </summary>
            public void Dispose()
            {
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferencesStore _store;
            private readonly List<KeyValuePair<string, object>> _changes = new List<KeyValuePair<string, object>>();
            private bool _clear;

            public Editor(SharedPreferencesStore store)
            {
                _store = store;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add(new KeyValuePair<string, object>(key, null));
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes.Add(new KeyValuePair<string, object>(key, value));
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes.Add(new KeyValuePair<string, object>(key, value));
                return this;
            }

            public bool Commit()
            {
                _store._Commit(_clear, _changes);
                _clear = false;
                _changes.Clear();
                return true;
            }

            public void Dispose()
            {
            }
        }
    }
}
