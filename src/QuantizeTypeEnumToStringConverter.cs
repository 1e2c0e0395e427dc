/*
 * WPF binding converter between QuantizeTypeEnum values and their item names from
 * EnumExtension.GetItemName, both ways.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ralleria.VOCALOID.VOCALOID5;

namespace Ralleria.VOCALOID
{
    namespace VOCALOID5
    {
        public class QuantizeTypeEnumToStringConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                string ret = null;
                // A value that is not a QuantizeTypeEnum makes the cast throw. That exception is
                // caught, so the converter returns null.
                try
                {
                    ret = EnumExtension.GetItemName((QuantizeTypeEnum)value);
                }
                catch (InvalidCastException)
                {
                }
                return ret;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                QuantizeTypeEnum ret = QuantizeTypeEnum.Off;
                try
                {
                    string v = value as string;
                    // Checks every enum value and returns the first whose item name equals the
                    // string. A string that matches none, or a value that is not a string, gives
                    // Off.
                    foreach (QuantizeTypeEnum key in Enum.GetValues(typeof(QuantizeTypeEnum)))
                    {
                        if (EnumExtension.GetItemName(key) == v)
                        {
                            ret = key;
                            break;
                        }
                    }
                }
                catch (InvalidCastException)
                {
                }
                return ret;
            }
        }
    }
}
