using System.Windows;
using System.Windows.Data;
using System;
using System.Linq;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Builds the window title from the bound values.
    /// </summary>
    public class MainWindowTitleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object paramter, System.Globalization.CultureInfo culture)
        {
            // Aggregate keeps the accumulated first value, so the result is values[0] as text, or
            // an empty string if it is null; an empty array throws.
            return values.Aggregate((first, second) => string.Format("{0}", first ?? ""));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object paramter, System.Globalization.CultureInfo culture)
        {
            // Title is display-only; two empty strings are returned regardless of input.
            return new object[] { "", "" };
        }
    }
}
