using System;

namespace BrivoNex.CustomClasses
{
    /// <summary>
    /// One point of a speed chart: a time with a download and/or an upload speed in Mbps. A point
    /// of the download series leaves Upload null, and one of the upload series leaves Download
    /// null.
    /// </summary>
    public class SpeedTestDataPoint
    {
        public DateTime MeasurementTime { get; set; }
        public double? Download { get; set; }
        public double? Upload { get; set; }

        public bool IsDownload => Download.HasValue;
        public bool IsUpload => Upload.HasValue;

        public SpeedTestDataPoint(DateTime measurementTime, double? download, double? upload)
        {
            MeasurementTime = measurementTime;
            Download = download;
            Upload = upload;
        }
    }
}
