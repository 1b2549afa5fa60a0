/*
 * One bandwidth chart point: a data amount over a start and end time, drawn in a given color.
 */
using System;
using Xamarin.Forms;

namespace BrivoNex.Models.Manage
{
    public class BandwidthChartDataPoint
    {
        public double DataAmount { get; set; }
        public Color Color { get; set; }
        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }
    }
}
