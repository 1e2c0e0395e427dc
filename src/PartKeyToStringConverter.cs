/*
 * WPF binding converter between a Key and its display string, both ways using
 * MediaDiv.MediaDivision.PartKeyDictionary.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ralleria.VOCALOID.VMM;

namespace Ralleria.VOCALOID
{
    namespace VOCALOID5
    {
        public class PartKeyToStringConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                Key key = (Key)value;
                // Keys that are not in the dictionary show as an empty string.
                if (!MediaDiv.MediaDivision.PartKeyDictionary.ContainsKey(key))
                {
                    return string.Empty;
                }
                return MediaDiv.MediaDivision.PartKeyDictionary[key];
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var source = (string)value;

                Key retKey = Key.None;
                // Reverse lookup by linear search. If several keys share a string, the first one
                // in enumeration order wins. No match gives Key.None.
                foreach (var item in MediaDiv.MediaDivision.PartKeyDictionary)
                {
                    if (item.Value == source)
                    {
                        retKey = item.Key;
                        break;
                    }
                }
                return retKey;
            }
        }
    }
}
