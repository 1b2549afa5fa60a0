// Stands in for Xamarin.Essentials' Connectivity (the served package throws for it outside a
// phone): the phone is on the Internet unless a test sets NetworkAccess to another value, which
// raises ConnectivityChanged.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static readonly object _lock = new object();
        private static NetworkAccess _networkAccess = NetworkAccess.Internet;

        /// <summary>
        /// Internet by default. Setting another value (a test does) raises ConnectivityChanged on
        /// the setting thread, as the phone does when its network changes.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                lock (_lock)
                {
                    return _networkAccess;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (_networkAccess == value)
                    {
                        return;
                    }
                    _networkAccess = value;
                }
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
