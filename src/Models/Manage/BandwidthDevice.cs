/*
 * Per-device bandwidth entry with name, id, color and data share.
 */
using Xamarin.Forms;

namespace BrivoNex.Models.Manage
{
    public class BandwidthDevice
    {
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public Color CoordinatedColor { get; set; }
        public double DataAmount { get; set; }
        public double DataPercentage { get; set; }
        /// <summary>
        /// Turns the 0–100 percentage into a star GridLength, so 25 becomes 0.25*, sized in
        /// proportion to other star cells.
        /// </summary>
        public GridLength DataPercentageGridLength
        {
            get => new GridLength(DataPercentage / 100, GridUnitType.Star);
        }

    }
}
