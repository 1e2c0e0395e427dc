/*
 * A knob slider whose text box shows its preview value and accepts only whole numbers inside the
 * slider's range when the box loses focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ralleria.VOCALOID.VOCALOID5.WaveEditorDiv
{
    class PitchShiftKnobTextSlider : KnobTextSlider
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_valueTextbox != null)
            {
                var valueBinding = new Binding("ValuePreview");
                // Searches up from the text box for the nearest element of this control's own
                // type, so the text is bound two-way to this slider's ValuePreview.
                valueBinding.RelativeSource = new RelativeSource(mode: RelativeSourceMode.FindAncestor, ancestorType: this.GetType(), ancestorLevel: 1);
                valueBinding.Mode = BindingMode.TwoWay;
                valueBinding.Converter = new DoubleToIntegerConverter(); /* ※ WPF の TextBox で値の範囲指定がうまく使用できないので対策が必要 */
                _valueTextbox.SetBinding(TextBox.TextProperty, valueBinding);
            }
        }

        /// <summary>
        /// Blank text, text that is not a plain integer (such as "3.5") and integers outside
        /// Minimum..Maximum all put the current Value back in the box; only an in-range integer
        /// sets Value. Bounds are truncated to int, so a Maximum of 12.7 accepts 12 but not 13.
        /// </summary>
        protected override void valueTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            // ピッチの値の場合はそれぞれ以下のような処理になる
            //   非数をフォーカスロストした場合は、直前の値を表示させる
            //   範囲内の整数であれば、コントロールの Value に反映させる
            //   範囲外の値であれば、直前の値を表示させる

            string content = _valueTextbox.Text;
            if (string.IsNullOrEmpty(content) || string.IsNullOrWhiteSpace(content))
            {
                _valueTextbox.Text = Value.ToString();
                return;
            }

            int result = 0;
            if(!Int32.TryParse(content, out result))
            {
                _valueTextbox.Text = Value.ToString();
                return;
            }

            if (result >= (int)Minimum && (int)Maximum >= result)
            {
                Value = result;
                return;
            }
            else
            {
                _valueTextbox.Text = Value.ToString();
                return;
            }
        }
    }
}
