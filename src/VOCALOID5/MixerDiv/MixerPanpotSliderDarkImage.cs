/*
 * Paints the background track of a horizontal pan slider: one 2-unit line with round caps, in the
 * Background brush, along the vertical centre of the control. Each end is inset by half a thumb
 * offset, which is the smaller of ThumbSize.Width and a tenth of ActualWidth, so the line stops
 * near the thumb's centre at either extreme. Changing Value invalidates the visual. The other
 * properties have only private getters and are set from outside.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	public class MixerPanpotSliderDarkImage : Control {
		public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(MixerPanpotSliderDarkImage));
		public double ImageHeight {
			private get { return (double)this.GetValue(ImageHeightProperty); }
			set { this.SetValue(ImageHeightProperty, value); }
		}
		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(MixerPanpotSliderDarkImage));
		public Size ThumbSize {
			private get { return (Size)this.GetValue(ThumbSizeProperty); }
			set { this.SetValue(ThumbSizeProperty, value); }
		}
		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(MixerPanpotSliderDarkImage));
		public double Maximum {
			private get { return (double)this.GetValue(MaximumProperty); }
			set { this.SetValue(MaximumProperty, value); }
		}
		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(MixerPanpotSliderDarkImage));
		public double Minimum {
			private get { return (double)this.GetValue(MinimumProperty); }
			set { this.SetValue(MinimumProperty, value); }
		}
		/// <summary>
		/// Reuses RangeBase.Value with a default of 0; the callback makes OnRender run again on
		/// each change.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(MixerPanpotSliderDarkImage), new PropertyMetadata(0.0d, (d, e) => { (d as MixerPanpotSliderDarkImage).InvalidateVisual(); }));
		public double Value {
			private get { return (double)this.GetValue(ValueProperty); }
			set { this.SetValue(ValueProperty, value); }
		}
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			//画像1
			double width = ActualWidth / 10;
			// E.g. with ActualWidth 200 and ThumbSize.Width 12, a tenth is 20 and the offset is
			// 12, so the track runs from x 6 to x 194.
			double thumbOffset = Math.Min(width, ThumbSize.Width);
			Rect baseRect1 = new Rect() {
				X = thumbOffset / 2,
				Y = 0,
				Width = this.ActualWidth - thumbOffset,
				Height = this.ActualHeight
			};
			Pen pen1 = new Pen {
				Thickness = 2.0,
				Brush = this.Background
			};
			pen1.StartLineCap = PenLineCap.Round;
			pen1.EndLineCap = PenLineCap.Round;
			// Freezing makes the pen immutable, so WPF need not track changes to it while
			// rendering.
			pen1.Freeze();

			StreamGeometry streamGeometry1 = new StreamGeometry();
			using (StreamGeometryContext streamContext1 = streamGeometry1.Open()) {
				streamContext1.BeginFigure(new Point(baseRect1.Left, this.ActualHeight / 2), false, false);
				streamContext1.LineTo(new Point(baseRect1.Right, this.ActualHeight / 2), true, false);
			}
			streamGeometry1.Freeze();
			dc.DrawGeometry(null, pen1, streamGeometry1);
		}
	}
}
