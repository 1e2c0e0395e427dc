/*
 * Paints the filled part of a vertical volume slider, growing up from the bottom of the inset
 * track. Its length is the track height times Value/Maximum, and y is flipped against ActualHeight
 * so the line starts near the bottom. A negative Value gives an empty rect, which leaves a
 * zero-length segment at the bottom edge. Each Value change invalidates the visual; the pen's
 * start cap, at the bottom, is flat and its end cap is round.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	public class MixerVolumeSliderLightImage : Control {
		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(MixerVolumeSliderLightImage));
		public Size ThumbSize {
			private get { return (Size)this.GetValue(ThumbSizeProperty); }
			set { this.SetValue(ThumbSizeProperty, value); }
		}
		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(MixerVolumeSliderLightImage));
		public double Maximum {
			private get { return (double)this.GetValue(MaximumProperty); }
			set { this.SetValue(MaximumProperty, value); }
		}
		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(MixerVolumeSliderLightImage));
		public double Minimum {
			private get { return (double)this.GetValue(MinimumProperty); }
			set { this.SetValue(MinimumProperty, value); }
		}
		public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(MixerVolumeSliderLightImage), new PropertyMetadata(0.0d, (d, e) => { (d as MixerVolumeSliderLightImage).InvalidateVisual(); }));
		public double Value {
			private get { return (double)this.GetValue(ValueProperty); }
			set { this.SetValue(ValueProperty, value); }
		}
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			//画像1
			double width = ActualHeight / 10;
			double thumbOffset = Math.Min(width, ThumbSize.Height);
			Rect baseRect1 = new Rect() {
				X = this.ActualWidth / 2,
				Y = thumbOffset / 2,
				Width = this.ActualWidth,
				Height = this.ActualHeight - thumbOffset
			};
			Rect valueRect1;
			// E.g. ActualHeight 300 and ThumbSize.Height 20 give an offset of 20, track Y 10 and
			// height 280; Value 0.5 with Maximum 1 gives height 140.
			if (Value >= 0) {
				valueRect1 = new Rect() {
					X = baseRect1.X,
					Y = baseRect1.Y,
					Width = baseRect1.Width,
					Height = baseRect1.Height * (Value / Maximum),
				};
			}
			else {
				valueRect1 = new Rect() {
					X = 0,
					Y = 0,
					Width = 0,
					Height = 0,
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
				// Flipped coordinates: the line starts at 300 - 10 = 290 and ends at 300 - (10 +
				// 140) = 150, so a larger Value reaches higher.
				streamContext1.BeginFigure(new Point(this.ActualWidth / 2, this.ActualHeight - valueRect1.Y), false, false);
				streamContext1.LineTo(new Point(this.ActualWidth / 2, this.ActualHeight - (valueRect1.Y + valueRect1.Height)), true, false);
			}
			streamGeometry1.Freeze();
			dc.DrawGeometry(null, pen1, streamGeometry1);
		}
	}
}
