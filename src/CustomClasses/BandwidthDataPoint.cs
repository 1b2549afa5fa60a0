using System;

namespace BrivoNex.CustomClasses
{
    /// <summary>
    /// One point of a device's bandwidth chart: a time with both a download and an upload amount.
    /// </summary>
    public class BandwidthDataPoint : SpeedTestDataPoint
    {
        public BandwidthDataPoint(DateTime measurementTime, double download, double upload)
            : base(measurementTime, download, upload)
        {
        }
    }
}
