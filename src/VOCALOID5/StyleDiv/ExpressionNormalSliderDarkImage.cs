/*
 * Paints a wedge of stacked trapezoid segments, narrow at the bottom centre and full width at the
 * top. Only the part lying above the level that Value marks between Minimum and Maximum is filled
 * with Background. The host only sets the properties and OnRender reads them. Setting Value alone
 * calls InvalidateVisual to repaint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
	/// <summary>
	/// ExpressionSliderのカスタムコントロールで、暗いバージョン用
	/// </summary>
	public class ExpressionNormalSliderDarkImage : Control
	{
		public static readonly DependencyProperty ImageWidthProperty =
			DependencyProperty.Register("ImageWidth", typeof(double), typeof(ExpressionNormalSliderDarkImage));
		public static readonly DependencyProperty ThumbSizeProperty =
			DependencyProperty.Register("ThumbSize", typeof(Size), typeof(ExpressionNormalSliderDarkImage));
		public static readonly DependencyProperty DivideCountProperty =
			DependencyProperty.Register("DivideCount", typeof(int), typeof(ExpressionNormalSliderDarkImage));

		public static readonly DependencyProperty MaximumProperty =
			RangeBase.MaximumProperty.AddOwner(typeof(ExpressionNormalSliderDarkImage));
		public static readonly DependencyProperty MinimumProperty =
			RangeBase.MinimumProperty.AddOwner(typeof(ExpressionNormalSliderDarkImage));
		public static readonly DependencyProperty ValueProperty =
			RangeBase.ValueProperty.AddOwner(typeof(ExpressionNormalSliderDarkImage),
				new PropertyMetadata(0.0, (d, e) =>
				{
					(d as ExpressionNormalSliderDarkImage).InvalidateVisual();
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
				Width = width,
				Height = ActualHeight - dockedHeight
			};
			// Half-width gained per unit of height, so a point h above the bottom of rect sits r*h
			// either side of the centre line.
			double r = rect.Width / 2.0 / rect.Height;
			// Unfilled height above the value: rect.Height 200, a range of 0 to 128 and Value 32
			// give 200 - 50 = 150, putting the level 50 above the bottom.
			double amount = rect.Height - rect.Height * ((Value - Minimum) / (Maximum - Minimum));
			// With rect.Height 200 and DivideCount 5 the gap is 2 and each segment is 38.4 high,
			// starting at 0, 40.4, 80.8, 121.2 and 161.6.
			double all_gap = rect.Height / (20 * DivideCount);
			double all_height = (rect.Height - (all_gap * (DivideCount - 1))) / DivideCount;
			double n0_x = rect.TopLeft.X + rect.Width / 2.0;
			Point p0 = new Point();
			Point[] p = new Point[3];
			for (int n = DivideCount - 1; n >= 0; n--)
			{
				// Heights count up from the bottom of rect. A segment that straddles the value
				// level has its lower edge raised to that level, and the top segment always ends
				// at rect.Height.
				double from_height = Math.Max(rect.Height - amount, (all_height + all_gap) * n);
				double to_height = n < (DivideCount - 1) ? from_height + all_height : rect.Height;
				var stream_geometry = new StreamGeometry();
				using (StreamGeometryContext stream_geometry_context = stream_geometry.Open())
				{   // (左下-連続面から作成)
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
				dc.DrawGeometry(Background, null, stream_geometry);
				// In the example, the segments from 161.6, 121.2 and 80.8 draw whole, the one at
				// 40.4 is raised to start at 50, and the loop stops there, so nothing below the
				// level is drawn.
				if (from_height <= (rect.Height - amount))
				{   // 値以下の領域のみ色を付ける
					break;
				}
			}
		}
	}
}
