/*
 * Paints the value part of a horizontal pan slider over the same inset track that the dark image
 * computes. A positive Value draws a line from the track centre to the right, scaled by
 * Value/Maximum; a negative Value draws it to the left, scaled by Value/Minimum. Each Value change
 * invalidates the visual, so the line follows the slider. The pen has a flat start cap and a round
 * end cap, so the segment's left end is square and its right end rounded.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	public class MixerPanpotSliderLightImage : Control {
		public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(MixerPanpotSliderLightImage));
		public double ImageHeight {
			private get { return (double)this.GetValue(ImageHeightProperty); }
			set { this.SetValue(ImageHeightProperty, value); }
		}
		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(MixerPanpotSliderLightImage));
		public Size ThumbSize {
			private get { return (Size)this.GetValue(ThumbSizeProperty); }
			set { this.SetValue(ThumbSizeProperty, value); }
		}
		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(MixerPanpotSliderLightImage));
		public double Maximum {
			private get { return (double)this.GetValue(MaximumProperty); }
			set { this.SetValue(MaximumProperty, value); }
		}
		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(MixerPanpotSliderLightImage));
		public double Minimum {
			private get { return (double)this.GetValue(MinimumProperty); }
			set { this.SetValue(MinimumProperty, value); }
		}
		public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(MixerPanpotSliderLightImage), new PropertyMetadata(0.0d, (d, e) => { (d as MixerPanpotSliderLightImage).InvalidateVisual(); }));
		public double Value {
			private get { return (double)this.GetValue(ValueProperty); }
			set { this.SetValue(ValueProperty, value); }
		}
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			//画像1
			double width = ActualWidth / 10;
			double thumbOffset = Math.Min(width, ThumbSize.Width);
			Rect baseRect1 = new Rect() {
				X = thumbOffset / 2,
				Y = 0,
				Width = this.ActualWidth - thumbOffset,
				Height = this.ActualHeight
			};
			Rect plusRect1;
			// E.g. with track X 6 and width 188, the centre is 100 and each half is 94. Value 32
			// with Maximum 64 gives width 47, a line from 100 to 147. Value 0 gives a zero-length
			// segment at the centre.
			if (Value >= 0) {
				plusRect1 = new Rect() {
					X = baseRect1.X + baseRect1.Width / 2,
					Y = baseRect1.Y,
					Width = (baseRect1.Width / 2) * (Value / Maximum),
					Height = baseRect1.Height
				};
			}
			else {
				// Minimum and a negative Value are both negative, so Value/Minimum is a positive
				// fraction. Value -32 with Minimum -64 gives width 47 ending at the centre, a line
				// from 53 to 100.
				plusRect1 = new Rect() {
					X = baseRect1.X + baseRect1.Width / 2 - (baseRect1.Width / 2) * (Value / Minimum),
					Y = baseRect1.Y,
					Width = (baseRect1.Width / 2) * (Value / Minimum),
					Height = baseRect1.Height
				};
			}
			Pen pen1 = new Pen {
				Thickness = 2.0,
				Brush = this.Background
			};
			pen1.StartLineCap = PenLineCap.Flat;
			pen1.EndLineCap = PenLineCap.Round;
			pen1.Freeze();

			StreamGeometry streamGeometry1 = new StreamGeometry();
			using (StreamGeometryContext streamContext1 = streamGeometry1.Open()) {
				streamContext1.BeginFigure(new Point(plusRect1.Left, this.ActualHeight / 2), false, false);
				streamContext1.LineTo(new Point(plusRect1.Right, this.ActualHeight / 2), true, false);
			}
			streamGeometry1.Freeze();
			dc.DrawGeometry(null, pen1, streamGeometry1);
		}
	}
}
