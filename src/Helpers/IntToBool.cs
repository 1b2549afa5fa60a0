/*
 * Converts between int and bool for Xamarin.Forms bindings: any nonzero int becomes true, and
 * ConvertBack maps true to 1, false to 0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace BrivoNex.Helpers
{
    public class IntToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value != 0;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;

        }
    }
}
