/*
 * Formats a tempo stored as an integer in hundredths as display text, with the number of decimals
 * chosen by the converter parameter; zero shows as an empty string, and converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    public class TempoToStringConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int tempo = (int)value;
            if(tempo == 0)
            {
                return string.Empty;
            }
            
            // For 12050, parameter "2" gives "120.5" and "1" gives "120.50". Any other parameter,
            // including null, divides as integers to "120". A tempo below 100 gives an empty
            // string under "###". Formatting uses the current culture, not the culture argument.
            switch ((string)parameter)
            {
                case "2":
                return string.Format("{0:0.##}", (float)(tempo / 100f));

                case "1":
                return string.Format("{0:0.00}", (float)(tempo / 100f));

                default:
                return string.Format("{0:###}", (int)(tempo / 100));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("想定外の使用方法です");
        }
    }
}
