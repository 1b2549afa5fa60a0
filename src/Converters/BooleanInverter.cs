using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrivoNex.Converters
{
    /// <summary>
    /// Binds the opposite of a bool, in both directions (App.xaml key "invert").
    /// </summary>
    public class BooleanInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
