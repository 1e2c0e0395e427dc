/*
 * WPF binding converter that multiplies a double by a factor given as the converter parameter
 * string, one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    namespace VOCALOID5
    {
        public class MultiplyParameterConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // UnsetValue tells WPF the converter produced no value, so the binding falls back.
                if (value == null || parameter == null) return DependencyProperty.UnsetValue;

                // The parameter is parsed with the current culture. Value 10 and parameter "0.5"
                // give 5.
                return ((double)value * double.Parse((string)parameter));
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException("想定外の使用方法です");
            }
        }
    }
}
