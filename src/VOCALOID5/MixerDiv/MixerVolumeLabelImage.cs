/*
 * Draws the dB scale beside a vertical volume slider. A short tick and a 9-point Verdana label,
 * both in the Background brush, go at the top (+6), at the bottom (-80) and at computed heights
 * for 0 down to -40. The frame is inset top and bottom by half a thumb offset, which is the
 * smaller of ThumbSize.Height and a tenth of ActualHeight.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MixerDiv {
	public class MixerVolumeLabelImage : Control {
		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(MixerVolumeLabelImage));
		public Size ThumbSize {
			private get { return (Size)this.GetValue(ThumbSizeProperty); }
			set { this.SetValue(ThumbSizeProperty, value); }
		}
		protected override void OnRender(DrawingContext dc) {
			base.OnRender(dc);

			double height = this.ActualHeight / 10;
			double thumbSize = Math.Min(height, this.ThumbSize.Height);

			// 外枠
			Rect frameRect = new Rect() { X = this.ActualWidth / 2, Y = thumbSize / 2, Width = this.ActualWidth, Height = this.ActualHeight - thumbSize };

			Point topPd = new Point(0, frameRect.Y);
			DrawLineAndLabel(dc, topPd, "+6");

			Point bottomPd = new Point(0, frameRect.Y + frameRect.Height);
			DrawLineAndLabel(dc, bottomPd, "-80");

			// For each label, slider positions j/100 are scanned from the bottom up. The tick goes
			// at the first position whose CalcDB(1 - j/100) is above the label and is not
			// VolumeMinDB; e.g. j 50 on a frame at Y 10 with height 280 gives y 150. Precision is
			// 1% of the frame, and a label with no match is not drawn.
			double[] labels = new double[] { 0, -5, -10, -15, -20, -30, -40 };
			for (int i = 0; i < labels.Length; i++) {
				for (int j = 0; j < 100; j++) {
					double blance = (double)j / 100.0d;
					double db = Common.CalcDB(1 - blance);
					if (db != Common.VolumeMinDB && db > labels[i]) {
						Point pd = new Point() {
							X = 0,
							Y = frameRect.Y + frameRect.Height - (frameRect.Height) * j / 100
						};
						DrawLineAndLabel(dc, pd, labels[i].ToString());
						break;
					}
				}
			}
		}

		private void DrawLineAndLabel(DrawingContext dc, Point leftpd, string lb) {
			Pen pen = new Pen() { Thickness = 2.0, Brush = this.Background };
			pen.StartLineCap = PenLineCap.Round;
			pen.EndLineCap = PenLineCap.Round;
			pen.Freeze();

			StreamGeometry streamGeometry = new StreamGeometry();
			using (StreamGeometryContext streamContext = streamGeometry.Open()) {
				streamContext.BeginFigure(new Point(leftpd.X, leftpd.Y), false, false);
				streamContext.LineTo(new Point(leftpd.X + 4, leftpd.Y), true, false);
			}
			streamGeometry.Freeze();
			dc.DrawGeometry(null, pen, streamGeometry);

			// ラベル
			FormattedText txt = new FormattedText(lb, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 9, this.Background);
			// Places the text 10 units right of the tick's start and 5.5 up, near the tick's
			// height.
			dc.DrawText(txt, new Point(leftpd.X + 10, leftpd.Y - 5.5));
		}
	}
}
