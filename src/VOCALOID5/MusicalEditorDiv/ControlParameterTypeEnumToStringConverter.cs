/*
 * Converts a ControlParameterTypeEnum value to its display name for WPF bindings, and back again.
 * Convert calls GetItemName on the value. ConvertBack searches the enum values for the first one
 * whose GetItemName equals the incoming string. A failed cast makes Convert return null, and a
 * string that matches no name makes ConvertBack return Velocity.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// コントロールパラメーター種別チェックモードと文字列への型コンバーター
    /// </summary>
    public class ControlParameterTypeEnumToStringConverter : IValueConverter
    {
        /// <summary>
        /// コンバーター
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換値</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays null when the value cannot be unboxed as ControlParameterTypeEnum, so the
            // caught InvalidCastException reaches the binding as a null result rather than an
            // exception.
            string ret = null;
            try
            {
                ret = ((ControlParameterTypeEnum)value).GetItemName();
            }
            catch (System.InvalidCastException)
            {
            }

            return ret;
        }

        /// <summary>
        /// 元に戻すコンバーター
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="targetType">型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ControlParameterTypeEnum ret = ControlParameterTypeEnum.Velocity;
            try
            {
                var selectedItem = value as string;
                // Enum.GetValues lists the values sorted by their numeric value, and the loop
                // stops at the first name match, so if two values share a name the lower one is
                // returned. A non-string value becomes null through the as cast and matches only
                // an item whose name is null.
                foreach (ControlParameterTypeEnum item in Enum.GetValues(typeof(ControlParameterTypeEnum)))
                {
                    if (item.GetItemName() == selectedItem)
                    {
                        ret = item;
                        break;
                    }
                }
            }
            catch (System.InvalidCastException)
            {
            }

            return ret;
        }
    }
}
