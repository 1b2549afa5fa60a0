// Reports the state of stubs/rltun, the stand-in of the app's native tunnel library librltun,
// for the host: whether a tunnel runs, on which descriptor, with which CA bundle path and device
// API key, and how many packets it read.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Rltun
{
    public static class NativeTunnel
    {
        private const string Library = "librltun";

        public static bool IsRunning
        {
            get { return rltunIsRunning() != 0; }
        }

        /// <summary>
        /// The descriptor of the running tunnel, or -1.
        /// </summary>
        public static int Fd
        {
            get { return rltunTunnelFd(); }
        }

        /// <summary>
        /// How many tunnels were started in this process.
        /// </summary>
        public static int StartCount
        {
            get { return rltunStartCount(); }
        }

        /// <summary>
        /// The packets that the last tunnel read.
        /// </summary>
        public static long PacketCount
        {
            get { return rltunPacketCount(); }
        }

        /// <summary>
        /// The CA bundle path that the last tunnel was given.
        /// </summary>
        public static string CaBundlePath
        {
            get { return _Text(rltunCopyCaBundlePath); }
        }

        /// <summary>
        /// The device API key that the last tunnel was given.
        /// </summary>
        public static string DeviceApiKey
        {
            get { return _Text(rltunCopyDeviceApiKey); }
        }

        private static string _Text(Func<byte[], int, int> copy)
        {
            var buffer = new byte[4096];
            var length = copy(buffer, buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, length);
        }

        [DllImport(Library)]
        private static extern int rltunIsRunning();

        [DllImport(Library)]
        private static extern int rltunTunnelFd();

        [DllImport(Library)]
        private static extern int rltunStartCount();

        [DllImport(Library)]
        private static extern long rltunPacketCount();

        [DllImport(Library)]
        private static extern int rltunCopyCaBundlePath(byte[] buffer, int size);

        [DllImport(Library)]
        private static extern int rltunCopyDeviceApiKey(byte[] buffer, int size);
    }
}
