// Stands in for Android.OS of Mono.Android: bundles, the build version, file descriptors and the
// main looper that runs posted work (service starts, broadcasts, activity results) in order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The phone's API level: 28 (Android 9) unless the host sets another.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    /// <summary>
    /// An open file descriptor. The VPN interface is one end of a socket pair: the tunnel reads
    /// and writes packets on Fd; SendPacket writes a packet from the other end, as if the phone
    /// sent it into the VPN.
    /// </summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        private const int AfUnix = 1;
        private const int SockDgram = 2;

        private readonly int _peer;

        private ParcelFileDescriptor(int fd, int peer)
        {
            Fd = fd;
            _peer = peer;
        }

        public int Fd { get; }

        public bool IsClosed { get; private set; }

        public void Close()
        {
            lock (this)
            {
                if (IsClosed)
                {
                    return;
                }
                IsClosed = true;
                close(Fd);
                close(_peer);
            }
        }

        /// <summary>
        /// For the host: puts one packet on the interface, for the tunnel to read.
        /// </summary>
        public bool SendPacket(byte[] packet)
        {
            lock (this)
            {
                return !IsClosed && write(_peer, packet, (IntPtr)packet.Length).ToInt64() == packet.Length;
            }
        }

        internal static ParcelFileDescriptor CreateSocketPair()
        {
            var ends = new int[2];
            if (socketpair(AfUnix, SockDgram, 0, ends) != 0)
            {
                throw new InvalidOperationException("socketpair failed: " + Marshal.GetLastWin32Error());
            }
            return new ParcelFileDescriptor(ends[0], ends[1]);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int socketpair(int domain, int type, int protocol, int[] ends);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    }

    /// <summary>
    /// The app's main looper: work posted to it runs on one thread, in order, each piece a moment
    /// after it was posted, so that it comes after the step that posted it (as Android runs it
    /// after the current message). Work that throws is printed and kept in Crashes.
    /// </summary>
    public sealed class Looper
    {
        /// <summary>
        /// How long posted work waits before it runs.
        /// </summary>
        public static readonly TimeSpan PostDelay = TimeSpan.FromMilliseconds(100);

        private static readonly object _lock = new object();
        private static readonly Queue<KeyValuePair<long, Action>> _queue = new Queue<KeyValuePair<long, Action>>();
        private static readonly List<Exception> _crashes = new List<Exception>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static Thread _thread;
        private static bool _busy;

        private Looper()
        {
        }

        /// <summary>
        /// What posted work threw, in order.
        /// </summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get
            {
                lock (_lock)
                {
                    return _crashes.ToList();
                }
            }
        }

        /// <summary>
        /// For the host: waits until no posted work is left (30 seconds at most). Returns false on
        /// a timeout.
        /// </summary>
        public static bool WaitForIdle()
        {
            return WaitForIdle(TimeSpan.FromSeconds(30));
        }

        public static bool WaitForIdle(TimeSpan timeout)
        {
            if (Thread.CurrentThread == _thread)
            {
                throw new InvalidOperationException("The main looper cannot wait for itself.");
            }
            var end = _clock.Elapsed + timeout;
            lock (_lock)
            {
                while (_queue.Count > 0 || _busy)
                {
                    var left = end - _clock.Elapsed;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(_lock, left);
                }
                return true;
            }
        }

        internal static void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(new KeyValuePair<long, Action>((_clock.Elapsed + PostDelay).Ticks, action));
                if (_thread == null)
                {
                    _thread = new Thread(_Run) { IsBackground = true, Name = "main looper" };
                    _thread.Start();
                }
                Monitor.PulseAll(_lock);
            }
        }

        private static void _Run()
        {
            while (true)
            {
                Action action;
                lock (_lock)
                {
                    while (_queue.Count == 0 || _queue.Peek().Key > _clock.Elapsed.Ticks)
                    {
                        if (_queue.Count == 0)
                        {
                            Monitor.Wait(_lock);
                        }
                        else
                        {
                            Monitor.Wait(_lock, TimeSpan.FromTicks(Math.Max(1, _queue.Peek().Key - _clock.Elapsed.Ticks)));
                        }
                    }
                    action = _queue.Dequeue().Value;
                    _busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("FATAL EXCEPTION: main looper: " + e);
                    lock (_lock)
                    {
                        _crashes.Add(e);
                    }
                }
                lock (_lock)
                {
                    _busy = false;
                    Monitor.PulseAll(_lock);
                }
            }
        }
    }
}
