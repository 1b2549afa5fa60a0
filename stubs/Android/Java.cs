// Stands in for the Java.* and Javax.* bindings of Mono.Android: the Java object base, Class, and
// Java.Net.NetworkInterface over this machine's network interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java-side object of the phone.
    /// </summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// A Java class, kept as the .NET type it was made from.
    /// </summary>
    public sealed class Class : Object
    {
        private Class(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public static Class FromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            return new Class(type);
        }
    }
}

namespace Java.Util
{
    public interface IEnumeration
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }
}

namespace Java.Net
{
    /// <summary>
    /// This machine's network interfaces as the phone reports them. The interface that the
    /// BRIVONEX_WIFI_INTERFACE environment variable names (e.g. "eth0" or "lo") is the phone's
    /// Wi-Fi and is reported as "wlan0"; with no such setting, or no such interface, the phone
    /// has no Wi-Fi interface. Other interfaces keep their names, except those named like a
    /// Wi-Fi interface ("wlan..."), which the phone does not have.
    /// </summary>
    public sealed class NetworkInterface : Java.Lang.Object
    {
        /// <summary>
        /// The name under which the phone reports its Wi-Fi interface.
        /// </summary>
        public const string WifiName = "wlan0";

        /// <summary>
        /// The environment variable that names the machine's interface reported as the Wi-Fi.
        /// </summary>
        public const string WifiSetting = "BRIVONEX_WIFI_INTERFACE";

        private readonly byte[] _hardwareAddress;

        private NetworkInterface(string name, byte[] hardwareAddress)
        {
            Name = name;
            _hardwareAddress = hardwareAddress;
        }

        public string Name { get; }

        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get { return new Enumeration(_All().Cast<Java.Lang.Object>().ToList()); }
        }

        /// <summary>
        /// Null when the interface has no hardware address (as the loopback interface).
        /// </summary>
        public byte[] GetHardwareAddress()
        {
            return _hardwareAddress == null ? null : (byte[])_hardwareAddress.Clone();
        }

        /// <summary>
        /// The machine's interface that the phone reports as wlan0, or null.
        /// </summary>
        internal static System.Net.NetworkInformation.NetworkInterface WifiInterface()
        {
            var wifiName = System.Environment.GetEnvironmentVariable(WifiSetting);
            if (string.IsNullOrEmpty(wifiName))
            {
                return null;
            }
            return System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(machineInterface => machineInterface.Name == wifiName);
        }

        internal static byte[] AddressOf(System.Net.NetworkInformation.NetworkInterface machineInterface)
        {
            var address = machineInterface.GetPhysicalAddress().GetAddressBytes();
            // An all-zero address is what the machine reports when there is none.
            return address.Length == 0 || address.All(part => part == 0) ? null : address;
        }

        private static IEnumerable<NetworkInterface> _All()
        {
            var wifi = WifiInterface();
            foreach (var machineInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (wifi != null && machineInterface.Name == wifi.Name)
                {
                    yield return new NetworkInterface(WifiName, AddressOf(machineInterface));
                }
                else if (!machineInterface.Name.ToLowerInvariant().Contains("wlan"))
                {
                    yield return new NetworkInterface(machineInterface.Name, AddressOf(machineInterface));
                }
            }
        }

        private sealed class Enumeration : Java.Lang.Object, Java.Util.IEnumeration
        {
            private readonly IList<Java.Lang.Object> _items;
            private int _next;

            public Enumeration(IList<Java.Lang.Object> items)
            {
                _items = items;
            }

            public bool HasMoreElements
            {
                get { return _next < _items.Count; }
            }

            public Java.Lang.Object NextElement()
            {
                if (_next >= _items.Count)
                {
                    throw new InvalidOperationException("No more elements.");
                }
                return _items[_next++];
            }
        }
    }
}

namespace Java.Security
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}

namespace Javax.Crypto
{
    /// <summary>
    /// Only here so that the namespace exists for a using line of the app.
    /// </summary>
    public static class NamespaceAnchor
    {
    }
}
