/*
 * Finds the device's Wi-Fi MAC address as an uppercase, colon-separated hex string. Before Android
 * 6.0 it asks WifiManager for the connection info. On later versions it lists the network
 * interfaces and returns the first one whose name contains "wlan", or null if none reports a
 * hardware address.
 */
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Java.Net;
using System.Collections.Generic;

namespace BrivoNex.Droid.Services
{
    public class MacHelper
    {
        public static string GetWifiMac(Context c)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                var manager = (WifiManager)c.GetSystemService(Context.WifiService);
                return manager.ConnectionInfo.MacAddress;
            }
            else
            {
                var macs = getAllMacs("wlan");
                // Uses the first match in the order the system lists the interfaces, for example
                // wlan0 before wlan1 if they come in that order.
                if (macs.Count > 0) 
                    return macs[0];
                return null;
            }            
        }

        private static List<string> getAllMacs(string filter)
        {
            List<string> macList = new List<string>();
            List<NetworkInterface> interfaces = new List<NetworkInterface>();
            var fe = NetworkInterface.NetworkInterfaces;
            while(fe.HasMoreElements)
            {
                // Copies the Java enumeration into a list so it can be walked with foreach.
                interfaces.Add((NetworkInterface)fe.NextElement());
            }

            foreach (var intf in interfaces)
            {
                // A null filter matches every interface; otherwise the test uses the lowercased
                // name, so "WLAN0" also matches "wlan".
                if (filter == null || intf.Name.ToLower().Contains(filter))
                {
                    byte[] mac = intf.GetHardwareAddress();
                    // Interfaces without a hardware address, such as loopback, return null and are
                    // skipped.
                    if (mac != null)
                    {
                        // BitConverter gives hyphenated hex, for example bytes 0x0A 0x1B become
                        // "0A-1B" and then "0A:1B".
                        var strmac = System.BitConverter.ToString(mac).Replace("-", ":");
                        macList.Add(strmac.ToUpper());
                    }
                }
            }
            
            return macList;
        }
    }
}
