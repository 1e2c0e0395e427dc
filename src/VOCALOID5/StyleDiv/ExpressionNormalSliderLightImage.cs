/*
 * Paints a wedge of stacked trapezoid segments, a point at the bottom centre widening to full
 * width at the top. Only the part from the bottom up to the level that Value marks between Minimum
 * and Maximum is filled with Background. Setting Value calls InvalidateVisual. OnRender then
 * rebuilds one frozen geometry per segment, bottom first, and stops at that level.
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
	public class ExpressionNormalSliderLightImage : Control
	{
		public static readonly DependencyProperty ImageWidthProperty =
			DependencyProperty.Register("ImageWidth", typeof(double), typeof(ExpressionNormalSliderLightImage));
		public static readonly DependencyProperty ThumbSizeProperty =
			DependencyProperty.Register("ThumbSize", typeof(Size), typeof(ExpressionNormalSliderLightImage));
		public static readonly DependencyProperty DivideCountProperty =
			DependencyProperty.Register("DivideCount", typeof(int), typeof(ExpressionNormalSliderLightImage));

		public static readonly DependencyProperty MaximumProperty =
			RangeBase.MaximumProperty.AddOwner(typeof(ExpressionNormalSliderLightImage));
		public static readonly DependencyProperty MinimumProperty =
			RangeBase.MinimumProperty.AddOwner(typeof(ExpressionNormalSliderLightImage));
		public static readonly DependencyProperty ValueProperty =
			RangeBase.ValueProperty.AddOwner(typeof(ExpressionNormalSliderLightImage),
				new PropertyMetadata(0.0, (d, e) =>
				{
					(d as ExpressionNormalSliderLightImage).InvalidateVisual();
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
			// デザインツール上で値Noneになることがある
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
			double r = rect.Width / 2.0 / rect.Height;
			// Filled height measured up from the bottom of rect: rect.Height 200, a range of 0 to
			// 128 and Value 32 give 50.
			double amount = rect.Height * ((Value - Minimum) / (Maximum - Minimum));
			double all_gap = rect.Height / (20 * DivideCount);
			// With rect.Height 200 and DivideCount 5 the gap is 2 and the segments are 38.4 high,
			// starting at 0, 40.4, 80.8, 121.2 and 161.6.
			double all_height = (rect.Height - (all_gap * (DivideCount - 1))) / DivideCount;
			double n0_x = rect.TopLeft.X + rect.Width / 2.0;
			Point p0 = new Point();
			Point[] p = new Point[3];
			for (int n = 0; n < DivideCount; n++)
			{
				double from_height = (all_height + all_gap) * n;
				// The upper edge of a segment is cut down to the value level when that level falls
				// inside it.
				double to_height = Math.Min(amount, (from_height + all_height));
				var stream_geometry = new StreamGeometry();
				using (StreamGeometryContext stream_geometry_context = stream_geometry.Open())
				{   // (左下-連続面から作成)
					// The corners run right-bottom, right-top, left-top, left-bottom. x spreads
					// r*h from the centre so the sides follow the wedge, and y counts up from the
					// bottom of rect.
					p0.X = n0_x + (r) * from_height;
					p[0].X = n0_x + (r) * to_height;
					p[1].X = n0_x - (r) * to_height;
					p[2].X = n0_x - (r) * from_height;
					p0.Y = rect.BottomLeft.Y - from_height;
					p[0].Y = rect.BottomLeft.Y - to_height;
					p[1].Y = p[0].Y;
					p[2].Y = p0.Y;
					stream_geometry_context.BeginFigure(p0, isFilled: true, isClosed: true);
					stream_geometry_context.PolyLineTo(p, isStroked: false, isSmoothJoin: true);
				}
				stream_geometry.Freeze();   // 変更不可
				// No pen is passed and the polyline is unstroked, so only the Background fill
				// shows.
				dc.DrawGeometry(Background, null, stream_geometry);
				// With the level at 50, the segment at 0 draws whole, the one at 40.4 is cut to
				// 40.4 to 50, and the loop ends. A Value at Minimum draws one zero-height shape
				// and stops.
				if (to_height >= amount)
				{   // 値以下の領域のみ色を付ける
					break;
				}
			}
		}
	}
}
