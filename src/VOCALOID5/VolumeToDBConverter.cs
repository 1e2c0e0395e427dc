using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shows a volume fader position in dB, CalcDB(1 - position) with one decimal place.
    /// </summary>
    public class VolumeToDBConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("{0:N1}", Common.CalcDB(1 - (double)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
