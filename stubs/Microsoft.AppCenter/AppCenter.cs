// Stands in for Microsoft.AppCenter's AppCenter: Start records its arguments; nothing is sent.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// The app secret of the last Start; null before it.
        /// </summary>
        public static string AppSecret { get; private set; }

        /// <summary>
        /// The services of the last Start; null before it.
        /// </summary>
        public static Type[] Services { get; private set; }

        /// <summary>
        /// How many times Start was called.
        /// </summary>
        public static int StartCount { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (_lock)
            {
                AppSecret = appSecret;
                Services = services;
                StartCount++;
            }
        }
    }
}
