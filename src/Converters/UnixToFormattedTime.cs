/*
 * Turns a Unix timestamp stored as an int into a local date and time string for display.
 */
using System;
using System.Globalization;
using BrivoNex.Helpers;
using Xamarin.Forms;

namespace BrivoNex.Converters
{
    public class UnixToFormattedTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object format, CultureInfo culture)
        {
            // Null gives an empty string; a boxed value of any type other than int makes the cast
            // throw.
            if ((int?)value == null)
            {
                return "";
            }
            var dt = EpochTools.FromUnixTime((int)value);
            // Uses a 12-hour clock with an AM/PM marker, for example 03/04/2021 02:05 PM.
            return dt.ToLocalTime().ToString("MM/dd/yyyy hh:mm tt");
        }

        public object ConvertBack(object value, Type targetType, object format, CultureInfo culture)
        {
            return 100000001;
        }
    }
}
