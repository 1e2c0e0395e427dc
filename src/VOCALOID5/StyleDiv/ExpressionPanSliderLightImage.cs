/*
 * Paints the filled part of an hourglass of trapezoid segments, full width at top and bottom and
 * narrowest at mid-height, for a value that may lie either side of zero. When Value is zero or
 * more, pan_rect spans from the middle up to the value's level; otherwise it spans down from the
 * middle. Only the segment pieces inside that band are filled with Background. Setting Value calls
 * InvalidateVisual to repaint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
	/// <summary>
	/// ExpressionSliderのカスタムコントロールで、明るいバージョン用
	/// </summary>
	public class ExpressionPanSliderLightImage : Control
	{
		public static readonly DependencyProperty ImageWidthProperty =
			DependencyProperty.Register("ImageWidth", typeof(double), typeof(ExpressionPanSliderLightImage));
		public static readonly DependencyProperty ThumbSizeProperty =
			DependencyProperty.Register("ThumbSize", typeof(Size), typeof(ExpressionPanSliderLightImage));
		public static readonly DependencyProperty DivideCountProperty =
			DependencyProperty.Register("DivideCount", typeof(int), typeof(ExpressionPanSliderLightImage));

		public static readonly DependencyProperty MaximumProperty =
			RangeBase.MaximumProperty.AddOwner(typeof(ExpressionPanSliderLightImage));
		public static readonly DependencyProperty MinimumProperty =
			RangeBase.MinimumProperty.AddOwner(typeof(ExpressionPanSliderLightImage));
		public static readonly DependencyProperty ValueProperty =
			RangeBase.ValueProperty.AddOwner(typeof(ExpressionPanSliderLightImage),
				new PropertyMetadata(0.0, (d, e) =>
				{
					(d as ExpressionPanSliderLightImage).InvalidateVisual();
				}));

		public double ImageWidth
		{
			private get { return (double)GetValue(ImageWidthProperty); }
			set { SetValue(ImageWidthProperty, value); }
		}
		public Size ThumbSize
		{
			private get { return (Size)GetValue(ThumbSizeProperty); }
			set { SetValue(ThumbSizeProperty, value); }
		}
        public int DivideCount
		{
			private get { return (int)GetValue(DivideCountProperty); }
			set { SetValue(DivideCountProperty, value); }
		}

		public double Maximum
		{
			private get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}
		public double Minimum
		{
			private get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
        }
		public double Value
		{
			private get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// 描画処理
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			double width = Math.Min(ActualWidth, ImageWidth);
			double headHeight = ActualHeight / 10;
			double dockedHeight = Math.Min(headHeight, ThumbSize.Height);
			var rect = new Rect
			{
				X = (ActualWidth - width) / 2.0,
				Y = dockedHeight / 2.0,
				Width = ImageWidth,
				Height = ActualHeight - dockedHeight
			};
			double r = rect.Width / rect.Height;
			double all_gap = rect.Height / (20 * DivideCount);
			// rect.Height 200 and DivideCount 10 give a gap of 1 and segments 19.1 high, starting
			// every 20.1.
			double all_height = (rect.Height - (all_gap * (DivideCount - 1))) / DivideCount;
			Rect pan_rect;
			// Positive values are measured against Maximum and negative ones against Minimum, so
			// both ratios come out positive. rect.Height 200, Maximum 64 and Value 32 give a band
			// of 50 to 100.
			if (Value >= 0)
			{   // 上側に伸ばす
				pan_rect = new Rect
				{
					X = rect.X,
					Y = rect.Height / 2.0 - (rect.Height / 2.0) * (Value / Maximum),
					Width = rect.Width,
					Height = (rect.Height / 2.0) * (Value / Maximum),
				};
			}
			else
			{   // 下側に伸ばす
				pan_rect = new Rect
				{
					X = rect.X,
					Y = rect.Height / 2.0,
					Width = rect.Width,
					Height = (rect.Height / 2.0) * (Value / Minimum),
				};
			}
			Point p0 = new Point();
			Point[] p = new Point[3];
			for (int n = 0; n < DivideCount; n++)
			{
				double from_height = (all_height + all_gap) * n;
				double to_height = from_height + all_height;
				// Segments are visited top to bottom, so once one starts below the band no later
				// segment can overlap it.
				if (from_height > pan_rect.BottomRight.Y)
				{   // これ以上値を塗らない
					break;
				}
				// A segment straddling the bottom of the band is trimmed to end there.
				if (to_height > pan_rect.BottomRight.Y)
				{
					to_height = pan_rect.BottomRight.Y;
				}
				// Segments ending above the band are skipped, and one straddling its top is
				// trimmed to start there.
				if (to_height < pan_rect.Y)
				{   // 開始位置以下
					continue;
				}
				if (from_height < pan_rect.Y)
				{
					from_height = pan_rect.Y;
				}
				// With the band at 50 to 100, segments 0 and 1 are skipped, segment 2 is trimmed
				// to 50 to 59.3, 3 and 4 draw whole, and segment 5 at 100.5 ends the loop.
				var stream_geometry = new StreamGeometry();
				using (StreamGeometryContext stream_geometry_context = stream_geometry.Open())
				{   // (左上-連続面から作成)
					p0.X = rect.X + r * from_height;
					p[0].X = rect.X + r * to_height;
					p[1].X = rect.TopRight.X - r * to_height;
					p[2].X = rect.TopRight.X - r * from_height;
					// Y adds rect.Y because pan_rect and the heights are measured from the top of
					// rect.
					p0.Y = rect.Y + from_height;
					p[0].Y = rect.Y + to_height;
					p[1].Y = p[0].Y;
					p[2].Y = p0.Y;
					stream_geometry_context.BeginFigure(p0, isFilled: true, isClosed: true);
					stream_geometry_context.PolyLineTo(p, isStroked: false, isSmoothJoin: true);
				}
				stream_geometry.Freeze();   // 変更不可
				dc.DrawGeometry(Background, null, stream_geometry);
			}
		}
	}
}
