/*
 * A track volume editor pairs a slider with a text box and, when the box loses focus, converts the
 * typed text into a slider value through Common.CalcVolume.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TrackVolumeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrackVolumeControl : BaseSliderTextBoxControl
    {
        #region Public.Methods.for.Xaml

        public TrackVolumeControl()
        {
            InitializeComponent();
            Initialize(this.PART_Slider, this.xTextBox, this.LostFocusTextBox);
        }

        private void LostFocusTextBox(object sender, RoutedEventArgs args)
        {
            // テキストボックスの文字列から値を求める
            double value;
            // Unparsable text is replaced by Common.CalcDB of 1.0 - Value, shown with one decimal
            // place. The slider is written only when the converted value differs from its current
            // value.
            if (double.TryParse(this.xTextBox.Text, out value))
            {
                value = Common.CalcVolume(value);

                // スライダーに適用して
                if (this.PART_Slider.Value != value)
                {
                    this.PART_Slider.Value = value;
                }
            }
            else
            {
                // 変更前の値を復元
                this.xTextBox.Text = string.Format("{0:N1}", Common.CalcDB(1.0 - this.Value));
            }
        }
        #endregion
    }
}
