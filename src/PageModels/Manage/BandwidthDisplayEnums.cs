/*
 * Enumerations for whether bandwidth is shown per device, site or group, and in which size or rate
 * unit.
 */
namespace BrivoNex.PageModels.Manage
{
 
    public enum BandwidthDisplayType
    {
        Device = 0,
        Site = 1,
        Group = 2
    }

    public enum BandwidthDisplayMetric
    {
        GB = 0,
        MB = 1,
        KB = 2,
        Bytes = 3,
        Mbps = 4,
        Kbps = 5
    }
}
