// Stands in for MonkeyCache's IBarrel: the cache calls the app makes.
using System;

namespace MonkeyCache
{
    public interface IBarrel
    {
        /// <summary>
        /// Stores data under key (replacing any entry) until UtcNow + expireIn.
        /// </summary>
        void Add<T>(string key, T data, TimeSpan expireIn);

        /// <summary>
        /// A new copy of the stored data, expired or not; default(T) for a missing key.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// True for any stored entry, expired or not.
        /// </summary>
        bool Exists(string key);

        /// <summary>
        /// True once the entry's time has passed; false for a missing key.
        /// </summary>
        bool IsExpired(string key);

        void Empty(params string[] key);

        void EmptyAll();
    }
}
