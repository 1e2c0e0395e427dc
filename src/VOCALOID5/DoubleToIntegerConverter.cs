using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shows a double as a whole number and reads typed whole numbers back as a double. Text that
    /// is not a whole number leaves the source unchanged.
    /// </summary>
    public class DoubleToIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double d))
            {
                return DependencyProperty.UnsetValue;
            }
            return ((int)Math.Round(d, MidpointRounding.AwayFromZero)).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (int.TryParse(value as string, NumberStyles.Integer, culture, out int result))
            {
                return (double)result;
            }
            return Binding.DoNothing;
        }
    }
}
