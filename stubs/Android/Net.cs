// Stands in for Android.Net.VpnService and Android.Net.Wifi of Mono.Android: the VPN consent,
// the VPN interface (a real descriptor, one end of a socket pair) and the Wi-Fi manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Net
{
    /// <summary>
    /// The phone's VPN service base. Host settings: ConsentGranted (the user has already allowed
    /// this app as VPN; Prepare then returns null), UserAcceptsConsent (the answer in the consent
    /// dialog), Revoke() (another VPN takes over). LastEstablished holds the last interface made.
    /// </summary>
    public class VpnService : global::Android.App.Service
    {
        private const string ConsentAction = "android.net.vpn.action.CONFIRM";
        private static int _consentRequests;

        /// <summary>
        /// Whether the user has allowed this app to be the phone's VPN. False on a new phone.
        /// </summary>
        public static bool ConsentGranted { get; set; }

        /// <summary>
        /// What the user answers in the consent dialog: true (OK) unless the host sets false.
        /// </summary>
        public static bool UserAcceptsConsent { get; set; } = true;

        /// <summary>
        /// How many times the consent dialog was shown.
        /// </summary>
        public static int ConsentRequests
        {
            get { return _consentRequests; }
        }

        /// <summary>
        /// The builder of the last interface established, or null.
        /// </summary>
        public static Builder LastEstablished { get; private set; }

        /// <summary>
        /// Null when the app holds the consent; else the intent of the consent dialog.
        /// </summary>
        public static Intent Prepare(Context context)
        {
            return ConsentGranted ? null : new Intent(ConsentAction);
        }

        public virtual void OnRevoke()
        {
        }

        /// <summary>
        /// For the host: another VPN takes over. The consent is withdrawn and every running VPN
        /// service of the app gets OnRevoke on the main looper.
        /// </summary>
        public static void Revoke()
        {
            ConsentGranted = false;
            foreach (var service in Running.OfType<VpnService>())
            {
                global::Android.OS.Looper.Post(service.OnRevoke);
            }
        }

        internal static bool IsConsentRequest(Intent intent)
        {
            return intent != null && intent.Action == ConsentAction;
        }

        internal static global::Android.App.Result AskConsent()
        {
            System.Threading.Interlocked.Increment(ref _consentRequests);
            Console.WriteLine("[vpn consent] " + (UserAcceptsConsent ? "OK" : "Cancel"));
            if (!UserAcceptsConsent)
            {
                return global::Android.App.Result.Canceled;
            }
            ConsentGranted = true;
            return global::Android.App.Result.Ok;
        }

        /// <summary>
        /// Describes the VPN interface; Establish makes it.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly List<string> _addresses = new List<string>();
            private readonly List<string> _routes = new List<string>();
            private readonly List<string> _dnsServers = new List<string>();
            private readonly List<string> _disallowedApplications = new List<string>();

            public Builder(VpnService service)
            {
            }

            /// <summary>
            /// "address/prefix", in the order added.
            /// </summary>
            public IReadOnlyList<string> Addresses
            {
                get { return _addresses; }
            }

            /// <summary>
            /// "address/prefix", in the order added.
            /// </summary>
            public IReadOnlyList<string> Routes
            {
                get { return _routes; }
            }

            public IReadOnlyList<string> DnsServers
            {
                get { return _dnsServers; }
            }

            public IReadOnlyList<string> DisallowedApplications
            {
                get { return _disallowedApplications; }
            }

            /// <summary>
            /// The interface that Establish returned, or null.
            /// </summary>
            public global::Android.OS.ParcelFileDescriptor Descriptor { get; private set; }

            public Builder AddAddress(string address, int prefixLength)
            {
                _addresses.Add(address + "/" + prefixLength);
                return this;
            }

            public Builder AddRoute(string address, int prefixLength)
            {
                _routes.Add(address + "/" + prefixLength);
                return this;
            }

            public Builder AddDnsServer(string address)
            {
                _dnsServers.Add(address);
                return this;
            }

            public Builder AddDisallowedApplication(string packageName)
            {
                _disallowedApplications.Add(packageName);
                return this;
            }

            /// <summary>
            /// Null unless the app holds the VPN consent.
            /// </summary>
            public global::Android.OS.ParcelFileDescriptor Establish()
            {
                if (!ConsentGranted)
                {
                    return null;
                }
                Descriptor = global::Android.OS.ParcelFileDescriptor.CreateSocketPair();
                LastEstablished = this;
                return Descriptor;
            }
        }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>
    /// The Wi-Fi manager. Its connection reports the hardware address of the phone's Wi-Fi
    /// interface (the machine's interface that BRIVONEX_WIFI_INTERFACE names), or null.
    /// </summary>
    public class WifiManager : Java.Lang.Object
    {
        internal static readonly WifiManager Instance = new WifiManager();

        private WifiManager()
        {
        }

        public WifiInfo ConnectionInfo
        {
            get
            {
                var wifi = Java.Net.NetworkInterface.WifiInterface();
                var address = wifi == null ? null : Java.Net.NetworkInterface.AddressOf(wifi);
                return new WifiInfo(address == null ? null : BitConverter.ToString(address).Replace("-", ":").ToLowerInvariant());
            }
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string macAddress)
        {
            MacAddress = macAddress;
        }

        public string MacAddress { get; }
    }
}
