/*
 * A binding converter for one parameter of one effect control. Convert turns the bound double into
 * display text using the effect's own formatting and unit label. ConvertBack parses text through
 * the same effect and clamps the result to 0..1. While StopConvert is set, both directions skip
 * the effect control and return placeholders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// パラメータを数値変換するクラス
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class EffectParameterValueConverter : IValueConverter
    {
        /// <summary>
        /// 変換を止めるフラグ
        /// コンバータを動的に再構築する時に、新しい正しい変換を動作させるまで変換が走ると
        /// other-exception発生したりする
        /// </summary>
        public bool StopConvert { get; set; } = false;

        private EffectBase _effectUI;
        /// <summary>
        /// This holds the parameter number that is passed to every formatting and parsing call on
        /// _effectUI.
        /// </summary>
        private int _index = int.MinValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EffectParameterValueConverter(EffectBase effectUI, int index)
        {
            if (effectUI == null)
            {
                throw new ArgumentNullException("引数がnull");
            }
            this._effectUI = effectUI;
            this._index = index;
        }

        /// <summary>
        /// 音源からUIへ送る時、パラメータを文字列へ変換
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (this.StopConvert)
            {
                return "";
            }

            // value must be a boxed double, and it is narrowed to float before formatting.
            float dvalue = (float)(double)value;
            // The unit label is appended directly after the formatted number.
            return _effectUI.StringValueFrom(dvalue, _index) + _effectUI.GetParameterLabel(_index);
        }

        /// <summary>
        /// UIから音源へ送る時、文字列をパラメータへ変換
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (this.StopConvert)
            {
                return null;
            }

            string str = (string)value;
            if (string.IsNullOrEmpty(str))
            {
                return 0.0f;
            }
            // Whitespace-only text falls back to 0, just like empty text.
            if (string.IsNullOrWhiteSpace(str))
            {
                return 0.0f;
            }
            float? dValue = _effectUI.FloatValueFrom(str, _index);
            if (dValue == null)
            {
                // Text the effect cannot parse becomes 0.
                return 0.0f;
            }
            // For example, a parsed 1.3 becomes 1.0 and -0.2 becomes 0.0.
            return Math.Max(0.0f, Math.Min(1.0f, dValue.Value));
        }
    }
}
