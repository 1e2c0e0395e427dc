/*
 * Binds a toggle button's checked state to an enum value. Convert parses the converter parameter
 * as a member name of the bound value's own enum type and returns true when the two are equal. A
 * null value or parameter gives UnsetValue, so the binding uses its fallback. ConvertBack throws,
 * so the binding must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// LowerZoneState(現在の表示内容を示すEnum)とToggleButtonの状態を変換するコンバータです。
    /// ConverterParameterに指定したEnum要素の文字列がLowerZoneStateと一致している時にTrue。
    /// 
    /// 想定しているのはToggleButton
    /// </summary>
    public class LowerZoneStateToToggleButtonConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null || parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            string compareString = Convenient.CastWithNullCheck<string>(parameter, "パラメーターにEnum要素の文字列が設定されていない");
            // The Convenient helpers are given the message for a parameter that is not a string
            // and for a bound value that is not an enum.
            Convenient.TypeCheck<Enum>(value, "BindingされたオブジェクトはEnum型ではない");
            
            // Enum.Parse is case-sensitive and throws for a name that is not in the enum. For
            // example, the parameter "MixerVisible" against LowerZoneStateType.MixerVisible gives
            // true, and against MediaVisible gives false.
            return value.Equals(Enum.Parse(value.GetType(), compareString));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("想定外の使用方法です");
        }
    }
}
