/*
 * Carries a maximum height value for the speed test graph.
 */
namespace BrivoNex.Models.Manage
{
    public class SpeedTestGraphValues
    {
        public double MaxHeight { get; set; }

        public SpeedTestGraphValues(double maxH)
        {
            this.MaxHeight = maxH;
        }
    }
}
