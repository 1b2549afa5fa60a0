/*
 * Brings up an Android VPN interface whose traffic is handed to a native library, and tears it
 * down on request. The static TunnelManager calls forward to one AndroidTunnelManager, which gets
 * the user's VPN consent through MainActivity when needed and then starts TurboVPNService. The
 * service builds the interface, gives its file descriptor to NativeTunnelWrapper, which runs the
 * native tunnel on its own thread, and keeps a foreground notification current. The service's
 * static instance field is the shared state that IsVpnConnected and DisconnectVpn read. Stored
 * settings decide whether a revoked or disabled VPN counts as tampering, and whether a boot or
 * package-update broadcast restarts the tunnel.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using FreshMvvm;
using BrivoNex.Droid;
using BrivoNex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BrivoNex
{
    public class TunnelManager
    {
        /// <summary>
        /// Prefix for every notification text shown by the service.
        /// </summary>
        private static string AppName = "BrivoNex";

        /// <summary>
        /// The tamper warning and the ongoing status notice use different IDs, so posting the
        /// warning does not replace the foreground notification.
        /// </summary>
        private static readonly int TAMPER_NOTIFICATION = 1;
        private static readonly int FOREGROUND_SERVICE_NOTIFICATION = 2;
        
        /// <summary>
        /// Addresses given to the tunnel interface; the /32 and /128 prefixes make each a single
        /// host address.
        /// </summary>
        private const string TUNNEL_IP = "10.50.34.57";
        private const string TUNNEL6_IP = "fd12:3456:789a:0001:3434:3434:0000:0001";
        private const int TUNNEL_PREFIX = 32;
        private const int TUNNEL6_PREFIX = 128;

        /// <summary>
        /// The one shared implementation behind all static calls.
        /// </summary>
        private static ITunnelManager impl = new AndroidTunnelManager();

        /// <summary>
        /// Answers from the service's in-process state (a live instance holding an established
        /// descriptor), not from a system query.
        /// </summary>
        public static async Task<bool> IsRunning()
        {
            return await impl.IsRunning();
        }

        public delegate void StartResultReceiver(bool success);
        public static void Start(StartResultReceiver callback)
        {
            impl.Start(callback);
        }

        public static void Stop()
        {
            impl.Stop();
        }
        
        private interface ITunnelManager
        {
            Task<bool> IsRunning();
            void Start(StartResultReceiver callback);
            void Stop();
        }

        private class AndroidTunnelManager : ITunnelManager
        {
            public async Task<bool> IsRunning()
            {
                return TurboVPNService.IsVpnConnected();
            }
            
            /// <summary>
            /// VpnService.Prepare returns an intent while the user has not granted VPN consent and
            /// null once it is granted. The callback gets true only when the service start was
            /// requested, not when the tunnel is actually up.
            /// </summary>
            public void Start(StartResultReceiver callback)
            {
                var vpnIntent = Android.Net.VpnService.Prepare(DroidApp.GetInstance());
                if (vpnIntent != null)
                {
                    // Without a live activity the consent screen cannot be shown, so the start is
                    // reported as failed.
                    var mainActivity = MainActivity.instance;
                    if (mainActivity == null)
                    {
                        callback(false);
                        return;
                    }
                    // The same request code is used here and in StartActivityForResult so the
                    // consent result is routed to this lambda; the service starts only if the user
                    // accepted.
                    mainActivity.registerActivityResultReceiver(61453, (requestCode, resultCode, data) =>
                    {
                        var success = resultCode == Result.Ok;
                        if (success) StartService();
                        callback(success);
                    });
                    mainActivity.StartActivityForResult(vpnIntent, 61453);
                }
                else
                {
                    // Consent is already held, so the service is started directly without any UI.
                    StartService();
                    callback(true);
                }
            }

            /// <summary>
            /// Used where no UI can be shown: it never asks for consent and does nothing when
            /// consent is missing or a tunnel is already established.
            /// </summary>
            public void StartIfAllowed()
            {
                if (!TurboVPNService.IsVpnAllowed()) return;
                if (TurboVPNService.IsVpnConnected()) return;
                StartService();
            }

            public void Stop()
            {
                TurboVPNService.DisconnectVpn();
            }

            private void StartService()
            {
                var app = DroidApp.GetInstance();
                var TurboVPNServiceClass = Java.Lang.Class.FromType(typeof(TurboVPNService));
                Intent serviceIntent = new Intent(app, TurboVPNServiceClass);
                // From Android O a background start must use StartForegroundService, which
                // requires the service to call StartForeground soon after; StartupStuff does that
                // first through UpdateForegroundNotification.
                if (Build.VERSION.SdkInt < BuildVersionCodes.O) 
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    DroidApp.GetInstance().StartService(serviceIntent);
#pragma warning restore CS0618 // Type or member is obsolete
                } 
                else 
                {
                    DroidApp.GetInstance().StartForegroundService(serviceIntent);
                }
            }
            
            [Service(Permission = "android.permission.BIND_VPN_SERVICE", Label = "RL Tunnel")]
            class TurboVPNService : Android.Net.VpnService
            {
                /// <summary>
                /// Set whenever the service is created or started and cleared in OnDestroy; the
                /// static IsVpnConnected and DisconnectVpn read it from other threads, hence
                /// volatile.
                /// </summary>
                private static volatile TurboVPNService instance;
                
                /// <summary>
                /// Non-null means the VPN interface is established; this is the test for
                /// "connected" throughout the class.
                /// </summary>
                private Android.OS.ParcelFileDescriptor fd;
                
                private volatile NativeTunnelWrapper wrapper;

                /// <summary>
                /// OnCreate and OnStartCommand both run StartupStuff; the fd check inside makes the
                /// later call skip setup when the tunnel is already up, while still refreshing
                /// instance.
                /// </summary>
                public override void OnCreate()
                {
                    StartupStuff();
                }

                public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
                {
                    StartupStuff();
                    // Sticky lets the system recreate a killed service, and the fresh
                    // OnStartCommand then re-establishes the tunnel.
                    return StartCommandResult.Sticky;
                }

                /// <summary>
                /// The lock serializes setup with the wrapper teardown in DisconnectVpnPrivate and
                /// OnDestroy. The foreground notification comes first so the foreground-start
                /// requirement is met before the tamper check and the connection attempt.
                /// </summary>
                private void StartupStuff()
                {
                    lock (this)
                    {
                        instance = this;
                        if (fd == null)
                        {
                            UpdateForegroundNotification(AppName + " service is starting up");
                            CheckForTampering();
                            ConnectVpn();
                        }    
                    }
                }

                public override void OnDestroy()
                {
                    instance = null;
                    // Destroyed without a disconnect, the native tunnel is stopped before its
                    // descriptor is closed.
                    lock (this)
                    {
                        wrapper?.Dispose();
                        wrapper = null;
                    }
                    if (fd != null)
                    {
                        fd.Close();
                    }
                    fd = null;
                }
                
                private void UpdateForegroundNotification(string message)
                {
                    var pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
                    // Reusing the same ID means each call replaces the status text of the one
                    // foreground notification rather than adding another.
                    StartForeground(FOREGROUND_SERVICE_NOTIFICATION, new Android.Support.V4.App.NotificationCompat.Builder(this, GetNotificationChannel())
                    .SetSmallIcon(Resource.Drawable.new_icon)
                    .SetContentText(message)
                    .SetContentIntent(pendingIntent)
                    .Build());
                }

                public new static bool IsVpnConnected()
                {
                    return instance != null && instance.fd != null;
                }

                public new static bool IsVpnAllowed()
                {
                    return Android.Net.VpnService.Prepare(DroidApp.GetInstance()) == null;
                }
                
                private void ConnectVpn()
                {
                    // Already established: a second call must not build another interface or start
                    // a second native tunnel.
                    if (fd != null) return;
                    
                    var builder = new Builder(this);

                    builder.AddAddress(TUNNEL_IP, TUNNEL_PREFIX);
                    builder.AddAddress(TUNNEL6_IP, TUNNEL6_PREFIX);
                    builder.AddRoute("0.0.0.0", 0);
                    builder.AddRoute("2000::", 3);

                    builder.AddDnsServer("8.8.4.4");
                    builder.AddDnsServer("8.8.8.8");
                    builder.AddDnsServer("2001:4860:4860::8844");
                    builder.AddDnsServer("2001:4860:4860::8888");

                    // The native tunnel runs inside this app's process, so excluding its own
                    // package keeps the tunnel's outgoing connections from being routed back into
                    // the tunnel.
                    builder.AddDisallowedApplication(PackageName);

                    // Establish returns null when the app is not prepared (consent missing or
                    // revoked); then no wrapper starts and the notification keeps its "starting
                    // up" text.
                    fd = builder.Establish();
                    if (fd == null) return;


                    // Only the raw descriptor number is passed on; the ParcelFileDescriptor still
                    // owns it, so it must stay open until the native tunnel has stopped.
                    wrapper = new NativeTunnelWrapper(fd.Fd);
                    wrapper.start();
                    UpdateForegroundNotification(AppName + " is active");
                }

                /// <summary>
                /// Does nothing when no service instance is alive.
                /// </summary>
                public static void DisconnectVpn()
                {
                    if (instance == null) return;
                    instance.DisconnectVpnPrivate();
                }

                /// <summary>
                /// Order matters: the native tunnel is stopped and its thread joined before the
                /// descriptor it reads is closed; StopSelf then leads to OnDestroy, which finds
                /// wrapper and fd already null.
                /// </summary>
                private void DisconnectVpnPrivate()
                {
                    lock (this)
                    {
                        if (wrapper != null)
                        {
                            wrapper.stop();
                            wrapper.Dispose();
                            wrapper = null;
                        }
                    }
                    if (fd != null)
                    {
                        fd.Close();
                        fd = null;
                    }
                    StopSelf();
                }

                /// <summary>
                /// Called when the system takes the VPN away from this service. Example: both
                /// settings true but consent no longer held, so there is no reconnect and
                /// CheckForTampering raises the warning and signs out.
                /// </summary>
                public override void OnRevoke()
                {
                    DisconnectVpnPrivate();
                    var TamperProtectionStatus = false;
                    var VPNStatus = false;
                    using (var justsetting = new JustSettings()) {
                        // TryParse sets the value to false when the setting is missing or not a
                        // boolean, so an absent setting counts as off.
                        bool.TryParse(justsetting.GetValueByKey("TamperProtectionStatus"), out TamperProtectionStatus);
                        bool.TryParse(justsetting.GetValueByKey("VPNStatus"), out VPNStatus);
                    }
                    if(IsVpnAllowed() && VPNStatus && TamperProtectionStatus) {
                        ConnectVpn();
                    }
                    CheckForTampering();
                }

                private void CheckForTampering()
                {
                    var TamperProtectionStatus = false;
                    var VPNStatus = false;
                    using (var justsetting = new JustSettings()) {
                        bool.TryParse(justsetting.GetValueByKey("TamperProtectionStatus"), out TamperProtectionStatus);
                        bool.TryParse(justsetting.GetValueByKey("VPNStatus"), out VPNStatus);
                    }
                    // Fires only when tamper protection is on and either consent is gone or
                    // VPNStatus is off. Example: protection true, VPNStatus false gives true and
                    // !(… && false), so it fires.
                    if(TamperProtectionStatus && !(IsVpnAllowed() && VPNStatus)) {
                        var pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), 0);
                        
                        var notification = new Android.Support.V4.App.NotificationCompat.Builder(this, GetNotificationChannel())
                            .SetContentTitle(AppName)
                            .SetContentText(AppName + " has been disabled. Re-enter your account credentials to re-enabled.")
                            .SetContentIntent(pendingIntent)
                            .SetAutoCancel(true)
                            .SetOngoing(false)
                            .SetSmallIcon(Resource.Drawable.new_icon);

#pragma warning disable CS0618 // Type or member is obsolete
                        var mNotificationManager = (NotificationManager) DroidApp.GetInstance().GetSystemService(Java.Lang.Class.FromType(typeof(NotificationManager)));
#pragma warning restore CS0618 // Type or member is obsolete
                        mNotificationManager.Notify(TAMPER_NOTIFICATION, notification.Build());

                        // The tamper report is sent before the session is cleared below.
                        var dataFactory = FreshIOC.Container.Resolve<IDataFactory>();
                        dataFactory.SendTamperNotification(CredType.DEVICE);

                        // Now sign out
                        var sessionService = FreshIOC.Container.Resolve<ISessionService>();
                        sessionService.ClearAll();
                        sessionService.ClearCache();
                        sessionService.RemoveOtherCredentials(true);
                        sessionService.RemoveUserAPICredentials();
                    }
                }


                private static string GetNotificationChannel()
                {
                    // Channels do not exist before Android O, so the builder gets an empty channel
                    // id there.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.O) return "";
                    var channelName = "brivonexvpn";
                    // Importance Low keeps the ongoing status notice silent; None would block the
                    // channel, so neither it nor the tamper warning would be shown.
                    var importance = NotificationImportance.Low;
                    var channel = new NotificationChannel(channelName, "BrivoNex Filter Service", importance);
                    channel.LockscreenVisibility = NotificationVisibility.Public;
#pragma warning disable CS0618 // Type or member is obsolete
                    var notificationManager = (NotificationManager) DroidApp.GetInstance().GetSystemService(Java.Lang.Class.FromType(typeof(NotificationManager)));
#pragma warning restore CS0618 // Type or member is obsolete
                    // The channel is created once; later calls find it and reuse it.
                    if (notificationManager.GetNotificationChannel(channelName) == null)
                    {
                        notificationManager.CreateNotificationChannel(channel);
                    }
                    return channelName;
                }

                /// <summary>
                /// Owns the thread that runs the native tunnel for one VPN descriptor; running
                /// keeps start and stop from acting twice.
                /// </summary>
                private class NativeTunnelWrapper : IDisposable
                {
                    private int fd;
                    
                    private volatile bool running = false;
                    
                    private System.Threading.Thread theThread;

                    [DllImport("librltun", EntryPoint = "startCTunnel")]
                    private static extern void startCTunnel(int fd, IntPtr caBundlePathStringPtr, IntPtr deviceApiKeyStringPtr);

                    [DllImport("librltun", EntryPoint = "stopCTunnel")]
                    private static extern void stopCTunnel();

                    public NativeTunnelWrapper(int fd)
                    {
                        this.fd = fd;
                    }
                    
                    public void start()
                    {
                        if (running) return;
                        running = true;
                        
                        string caCertDest = null;

                        string pemStr;
                        // The bundled CA bundle is copied from assets into the app data directory
                        // so the native library can open it by file path; it is overwritten on
                        // every start.
                        using (StreamReader reader = new StreamReader(DroidApp.GetInstance().Assets.Open("cacert.pem")))
                        {
                            pemStr = reader.ReadToEnd();
                        }

                        caCertDest = DroidApp.GetInstance().ApplicationInfo.DataDir + "/cacert.pem";
                        File.WriteAllText(caCertDest, pemStr);
                        
                        string apiKey;
                        using (var justsetting = new JustSettings()) {
                            apiKey = justsetting.GetValueByKey("DeviceAPIKey");
                        }

                        // The ANSI strings are allocated on this thread and freed only after
                        // startCTunnel returns, so they stay valid for the whole native run; stop
                        // relies on that return by joining this thread.
                        theThread = new System.Threading.Thread(() => {
                            
                            IntPtr caCertDestPtr = Marshal.StringToHGlobalAnsi(caCertDest);
                            IntPtr apiKeyPtr = Marshal.StringToHGlobalAnsi(apiKey);
                            
                            startCTunnel(fd, caCertDestPtr, apiKeyPtr);
                            
                            Marshal.FreeHGlobal(apiKeyPtr);
                            Marshal.FreeHGlobal(caCertDestPtr);
                        });
                        theThread.Start();
                        
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    /// <summary>
                    /// stopCTunnel makes the running native call return, and Join waits for it and
                    /// for the string cleanup. Callers hold the service lock, so the lock stays
                    /// held until the thread ends.
                    /// </summary>
                    public void stop()
                    {
                        if (!running) return;
                        running = false;
                        stopCTunnel();
                        theThread.Join();
                        theThread = null;
                    }

                    public void Dispose()
                    {
                        // Dispose just delegates to stop, so disposing an already stopped wrapper
                        // is a no-op.
                        stop();
                    }
                }
            }
        }
        
        /// <summary>
        /// After a reboot or an app update, restarts the tunnel only when VPNStatus is stored as
        /// true; StartIfAllowed never prompts, so without existing consent nothing starts.
        /// </summary>
        [BroadcastReceiver(Enabled = true)]
        [IntentFilter(new[] { Intent.ActionBootCompleted, Intent.ActionMyPackageReplaced })]
        class RestartOrUpdateReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                var VPNStatus = false;
                using (var justsetting = new JustSettings()) {
                    bool.TryParse(justsetting.GetValueByKey("VPNStatus"), out VPNStatus);
                }
                if(VPNStatus) {
                    var tunnelManager = new AndroidTunnelManager();
                    tunnelManager.StartIfAllowed();
                }
            }
        }
    }
}
