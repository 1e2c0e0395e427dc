/*
 * Volume control whose text box shows decibels while the slider holds a volume position. Leaving
 * the text box converts the typed dB with Common.CalcVolume; blank or unparsable text restores the
 * display from the slider instead. Maximum and Minimum are RangeBase's properties added to this
 * type, so they can be set like a slider's range.
 */
using Ralleria.VOCALOID.VOCALOID5.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	/// <summary>
	/// MixerVolumeControl.xaml の相互作用ロジック
	/// </summary>
	public partial class MixerVolumeControl : BaseSliderTextBoxControl {
		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(MixerVolumeControl));
		public double Maximum {
			private get { return (double)this.GetValue(MaximumProperty); }
			set { this.SetValue(MaximumProperty, value); }
		}

		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(MixerVolumeControl));
		public double Minimum {
			private get { return (double)this.GetValue(MinimumProperty); }
			set { this.SetValue(MinimumProperty, value); }
		}

		public MixerVolumeControl() {
			InitializeComponent();
			this.Initialize(this.PART_Slider, this.xTextBox, this.LostFocusTextBox);
		}

		private void LostFocusTextBox(object sender, RoutedEventArgs args) {
			string text = this.xTextBox.Text;
			if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text)) {
				// The shown dB is CalcDB of the inverted slider value (1 - Value), formatted with
				// one decimal.
				this.xTextBox.Text = string.Format("{0:N1}", Common.CalcDB(1 - this.Value));
				return;
			}
			double value = 0.0d;
			if (double.TryParse(text, out value) == false) {
				this.xTextBox.Text = string.Format("{0:N1}", Common.CalcDB(1 - this.Value));
				return;
			}

			// Typed text is taken as dB and converted to a slider value; no clamp is applied here.
			value = Common.CalcVolume(value);
			if (this.PART_Slider.Value != value) {
				this.PART_Slider.Value = value;
			}
		}
	}
}
