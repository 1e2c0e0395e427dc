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
            // Aggregate joins the bound values in order with " - ", a null one as an empty string;
            // an empty array throws.
            return values.Aggregate((first, second) => string.Format("{0} - {1}", first ?? "", second ?? ""));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object paramter, System.Globalization.CultureInfo culture)
        {
            // Title is display-only; two empty strings are returned regardless of input.
            return new object[] { "", "" };
        }
    }
}
