/*
 * Contract for reading legacy API key, MAC, PIN, tamper and VPN values, clearing them, and
 * disposing.
 */
using System;

namespace BrivoNex.Services
{
    public interface ILegacySettings : IDisposable
    {
        string GetDeviceAPIKey();

        string GetMAC();

        bool? GetTamperProtectionState();

        bool? GetVPNState();

        string GetPIN();

        void ClearAll();
    }
}
