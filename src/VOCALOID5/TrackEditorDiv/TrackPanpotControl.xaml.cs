/*
 * A track panpot editor pairs a slider with a text box through the base class and turns typed text
 * back into a slider value when the box loses focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TrackPanpotControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrackPanpotControl : BaseSliderTextBoxControl
    {
        #region Public.Methods.for.Xaml

        public TrackPanpotControl()
        {
            InitializeComponent();
            // InitializeComponent must run first so that PART_Slider and xTextBox exist when they
            // are passed to Initialize.
            Initialize(this.PART_Slider, this.xTextBox, this.LostFocusTextBox);
        }
        private void LostFocusTextBox(object sender, RoutedEventArgs args)
        {
            // テキストボックスの文字列から値を求める
            int value;
            // Only whole numbers parse, and the result is clamped to the slider range, so typing
            // 100 with a maximum of 63 sets 63. Text such as 1.5, or empty text, restores the old
            // value instead.
            if (int.TryParse(this.xTextBox.Text, out value))
            {
                // 範囲を制限する
                value = (int)Math.Max(this.PART_Slider.Minimum, Math.Min(this.PART_Slider.Maximum, value));

                // スライダーに適用して
                if (this.PART_Slider.Value != value)
                {
                    this.PART_Slider.Value = value;
                }
            }
            else
            {
                // 変更前の値を復元
                this.xTextBox.Text = ((int)this.Value).ToString();
            }
        }
        #endregion
    }
}
