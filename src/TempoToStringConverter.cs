/*
 * WPF binding converter between an int tempo stored as hundredths and its text form, clamped to
 * WIVSMTempo's range on the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    namespace VOCALOID5
    {
        public class TempoToStringConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {

                var tempo = (int)value;
                var decimalPoint = (string)parameter;
                // Tempo 0 shows as empty. For 12050, parameter "2" gives "120.5", "1" gives
                // "120.50", and any other parameter gives "120" by integer division. With "###", a
                // tempo under 100 divides to 0 and also shows as empty.
                return tempo == 0 ? string.Empty : decimalPoint == "2" ? string.Format("{0:0.##}", (float)((float)tempo / 100)) :
                                                   decimalPoint == "1" ? string.Format("{0:0.00}", (float)((float)tempo / 100)) :
                                                                         string.Format("{0:###}", tempo / 100);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double source;
                // Text that does not parse with the current culture converts to 0.
                if (!double.TryParse(value as string, out source)) return 0;
                // Math.Round rounds half to even. For example, "120.5" gives 12050 before
                // clamping.
                return (int)(Math.Min(WIVSMTempo.MaxValue, Math.Max(WIVSMTempo.MinValue, Math.Round(source * 100)))); // テンポ単位からoid単位へ
            }
        }
    }
}
