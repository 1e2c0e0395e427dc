/*
 * Integer-only variant of KnobTextSlider. Its template's text box shows ValuePreview through a
 * two-way binding with an integer converter. Typed text is committed to Value on Return, Tab or
 * loss of focus, and thrown away on Escape. KeyDown and LostFocus work together through the _isEsc
 * flag: Escape sets it and moves focus away, and the LostFocus that follows reads it to restore
 * the text, then clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    public class BreathKnobTextSlider : KnobTextSlider
    {
        private bool _isEsc = false;

        /// <summary>
        /// The base template hookup runs first, so _valueTextbox is rebound only when the base
        /// found a text box. The FindAncestor source looks for this control's own runtime type at
        /// level 1, so it resolves to the slider that owns the template, subclasses included.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_valueTextbox != null)
            {
                var binding = new Binding(nameof(ValuePreview))
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, GetType(), 1),
                    Mode = BindingMode.TwoWay,
                    Converter = new DoubleToIntegerConverter()
                };
                _valueTextbox.SetBinding(TextBox.TextProperty, binding);
            }
        }
        /// <summary>
        /// テキストボックスのフォーカスが外れたとき処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベント引数</param>
        protected override void valueTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            // On the Escape path the text is reset to the committed Value, and ValuePreview is
            // pulled back to match, so the preview shown while typing does not outlive a cancel.
            // Any other loss of focus commits through SetValue.
            if (sender is TextBox)
            {
                if(_isEsc)
                {
                    _valueTextbox.Text = Value.ToString();
                    if(ValuePreview != Value)
                    {
                        ValuePreview = Value;
                    }
                }
                else
                {
                    SetValue();
                }
            }

            // Cleared on every focus loss, so one Escape cancels only the edit it ended.
            _isEsc = false;
        }

        /// <summary>
        /// テキストボックスのキー押下イベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="args">イベント引数</param>
        protected override void valueTextBox_KeyDown(object sender, KeyEventArgs args)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                Key key = args.Key;
                // Return and Tab commit first and then move focus on. That focus move triggers
                // LostFocus, which, with _isEsc false, runs SetValue once more on the already
                // clamped text and gets the same result.
                if (key == Key.Return || key == Key.Tab)
                {
                    SetValue();
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (key == Key.Escape)
                {
                    // The flag has to be set before MoveFocus, because the LostFocus it triggers
                    // is where the cancel is carried out.
                    _isEsc = true;
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Parses the text as an integer, clamps it to the Minimum..Maximum range and writes the
        /// clamped number back to both the text and Value. For example, with Minimum 0 and Maximum
        /// 100, "150" becomes 100 and "-5" becomes 0. Text that is not a whole number, such as "",
        /// "abc" or "1.5", sets Value to 0 directly.
        /// </summary>
        private void SetValue()
        {
            if (int.TryParse(_valueTextbox.Text, out int num))
            {
                if (num < Minimum)
                {
                    num = (int)Minimum;
                }
                else if (Maximum < num)
                {
                    num = (int)Maximum;
                }
                _valueTextbox.Text = num.ToString();
                Value = num;
            }
            else
            {
                Value = 0;
                _valueTextbox.Text = Value.ToString();
            }
        }
    }
}
