/*
 * Paints the background track of a vertical volume slider: a 2-unit round-capped line in the
 * Background brush down the horizontal centre, starting half a thumb offset below the top. The
 * offset is the smaller of ThumbSize.Height and a tenth of ActualHeight.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	public class MixerVolumeSliderDarkImage : Control {
		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(MixerVolumeSliderDarkImage));
		public Size ThumbSize {
			private get { return (Size)this.GetValue(ThumbSizeProperty); }
			set { this.SetValue(ThumbSizeProperty, value); }
		}
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			double width = ActualHeight / 10;
			double thumbOffset = Math.Min(width, ThumbSize.Height);
			Rect baseRect = new Rect() {
				X = this.ActualWidth / 2,
				Y = thumbOffset / 2,
				Width = this.ActualWidth,
				Height = this.ActualHeight - thumbOffset
			};

			Pen pen = new Pen {
				Thickness = 2.0,
				Brush = this.Background
			};
			pen.StartLineCap = PenLineCap.Round;
			pen.EndLineCap = PenLineCap.Round;
			pen.Freeze();

			StreamGeometry streamGeometry = new StreamGeometry();
			using (StreamGeometryContext streamContext = streamGeometry.Open()) {
				streamContext.BeginFigure(new Point(this.ActualWidth / 2, baseRect.Y), false, false);
				// The end y is baseRect.Height itself; e.g. ActualHeight 300 and ThumbSize.Height
				// 20 give an offset of 20 and a line from y 10 to y 280.
				streamContext.LineTo(new Point(this.ActualWidth / 2, baseRect.Height), true, false);
			}
			streamGeometry.Freeze();
			dc.DrawGeometry(null, pen, streamGeometry);
		}
	}
}
