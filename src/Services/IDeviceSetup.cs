/*
 * Platform contract with one method, GetMac, that returns a string.
 */
namespace BrivoNex.Services
{
    public interface IDeviceSetup
    {
        string GetMac();
    }
}
