/*
 * Pan control that pairs a slider with a text box. The constructor passes both, plus a lost-focus
 * handler, to the base Initialize, and that handler turns typed text into a clamped slider value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	/// <summary>
	/// MixerPanpotControl.xaml の相互作用ロジック
	/// </summary>
	public partial class MixerPanpotControl : BaseSliderTextBoxControl {
		public MixerPanpotControl() {
			InitializeComponent();
			this.Initialize(this.PART_Slider, this.xTextBox, this.LostFocusTextBox);
		}

		private void LostFocusTextBox(object sender, RoutedEventArgs args) {
			string text = this.xTextBox.Text;
			// Blank or unparsable text only writes the current Value back into the text box and
			// leaves the slider alone.
			if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text)) {
				this.xTextBox.Text = this.Value.ToString();
				return;
			}
			double value = 0.0d;
			if (double.TryParse(text, out value) == false) {
				this.xTextBox.Text = this.Value.ToString();
				return;
			}

			// Clamps to the slider range; e.g. with Minimum -50 and Maximum 50, a typed 80 becomes
			// 50.
			value = Math.Max(this.PART_Slider.Minimum, Math.Min(this.PART_Slider.Maximum, value));

			if (this.PART_Slider.Value != value) {
				this.PART_Slider.Value = value;
			}
		}
	}
}
