/*
 * Formats a double as text truncated toward zero to one decimal place, for binding attack and
 * release effect values, and parses edited text back unless IsHyphon is set.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class AttackReleaseEffectHyphonConverter : IValueConverter
    {
        /// <summary>
        /// When true, ConvertBack rejects every edit by returning DependencyProperty.UnsetValue.
        /// </summary>
        public bool IsHyphon { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string number = null;
            try
            {
                // A value that is not a boxed double throws InvalidCastException, which is caught,
                // so Convert returns null.
                var tmpValue = (double)value;
                var base10 = Math.Pow(10.0, 1);
                // Positive values use Floor and others use Ceiling, so both move toward zero: 1.27
                // becomes 12.7, then 12, then 1.2, and -1.27 becomes -12.7, then -12, then -1.2.
                tmpValue = (0.0 < tmpValue) ? Math.Floor(tmpValue * base10)/base10 : Math.Ceiling(tmpValue * base10)/base10;

                number = tmpValue.ToString();
                // Whole results 0, 1 and 2 get ".0" appended, so 1 shows as "1.0" and not "1";
                // other whole numbers such as 3 get no suffix.
                if (tmpValue == 0 || tmpValue == 1 || tmpValue == 2)
                {
                    number += ".0";
                }
            }
            catch (InvalidCastException) { }

            return number;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double returnValue = 0;
            try
            {
                if (IsHyphon)
                {
                    return DependencyProperty.UnsetValue;
                }

                // Non-string input makes `value as string` null, TryParse fails, and the binding
                // source is left unchanged.
                if (!Double.TryParse(value as string, out returnValue))
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            catch (InvalidCastException) { }

            return returnValue;
        }
    }
}
