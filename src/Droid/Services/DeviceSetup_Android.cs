/*
 * Dependency-service implementation of IDeviceSetup that returns the Wi-Fi MAC address string, or
 * null, from MacHelper, using the application context.
 */
using System;
using BrivoNex.Services;
using Plugin.CurrentActivity;
using Java.Net;
using BrivoNex.Droid.Services;
using Android.Net.Wifi;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceSetup_Android))]
namespace BrivoNex.Droid.Services
{
    public class DeviceSetup_Android : IDeviceSetup
    {
        public string GetMac()
        {
            return MacHelper.GetWifiMac(CrossCurrentActivity.Current.AppContext);
        }
    }
}
