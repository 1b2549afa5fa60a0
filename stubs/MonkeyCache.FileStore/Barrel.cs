// Stands in for MonkeyCache.FileStore's Barrel: a cache kept in files, one file per key, in a
// folder per ApplicationId, so a second start of the app finds what the first stored.
using System;
using System.IO;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    /// <summary>
    /// Entries live in {base}/{ApplicationId}/{escaped key}.barrel, where {base} is the folder
    /// that the BRIVONEX_DATA environment variable names, else the user's local application
    /// data folder. The folder is worked out on each call, so a test may point it elsewhere.
    /// </summary>
    public class Barrel : IBarrel
    {
        private const string EntryExtension = ".barrel";

        private static readonly object _lock = new object();

        // Text that looks like a date stays text, so a stored string comes back as it went in.
        private static readonly JsonSerializerSettings _readSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        private static readonly Barrel _current = new Barrel();

        private Barrel()
        {
        }

        /// <summary>
        /// Names the cache's folder; set before the first use of Current.
        /// </summary>
        public static string ApplicationId { get; set; }

        public static IBarrel Current
        {
            get
            {
                if (string.IsNullOrEmpty(ApplicationId))
                {
                    throw new InvalidOperationException("Barrel.ApplicationId must be set before Barrel.Current is used.");
                }
                return _current;
            }
        }

        /// <summary>
        /// The folder that holds this ApplicationId's entries.
        /// </summary>
        public static string CacheFolder
        {
            get
            {
                var baseFolder = Environment.GetEnvironmentVariable("BRIVONEX_DATA");
                if (string.IsNullOrEmpty(baseFolder))
                {
                    baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                }
                return Path.Combine(baseFolder, ApplicationId);
            }
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry
            {
                Key = key,
                ExpirationDate = DateTime.UtcNow + expireIn,
                Contents = JsonConvert.SerializeObject(data)
            };
            lock (_lock)
            {
                var path = _EntryPath(key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temporary = path + ".tmp";
                File.WriteAllText(temporary, JsonConvert.SerializeObject(entry));
                File.Move(temporary, path, true);
            }
        }

        public T Get<T>(string key)
        {
            var entry = _Read(key);
            if (entry == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(entry.Contents, _readSettings);
        }

        public bool Exists(string key)
        {
            lock (_lock)
            {
                return File.Exists(_EntryPath(key));
            }
        }

        public bool IsExpired(string key)
        {
            var entry = _Read(key);
            return entry != null && entry.ExpirationDate < DateTime.UtcNow;
        }

        public void Empty(params string[] key)
        {
            lock (_lock)
            {
                foreach (var k in key)
                {
                    var path = _EntryPath(k);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every entry of this ApplicationId; other files in the folder stay.
        /// </summary>
        public void EmptyAll()
        {
            lock (_lock)
            {
                var folder = CacheFolder;
                if (!Directory.Exists(folder))
                {
                    return;
                }
                foreach (var path in Directory.GetFiles(folder, "*" + EntryExtension))
                {
                    File.Delete(path);
                }
            }
        }

        private static string _EntryPath(string key)
        {
            return Path.Combine(CacheFolder, Uri.EscapeDataString(key) + EntryExtension);
        }

        private static Entry _Read(string key)
        {
            lock (_lock)
            {
                var path = _EntryPath(key);
                if (!File.Exists(path))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path), _readSettings);
            }
        }

        /// <summary>
        /// What one entry's file holds.
        /// </summary>
        private class Entry
        {
            public string Key { get; set; }

            public DateTime ExpirationDate { get; set; }

            public string Contents { get; set; }
        }
    }
}
