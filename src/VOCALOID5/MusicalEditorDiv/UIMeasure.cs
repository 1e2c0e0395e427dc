/*
 * Four UIMeasureBase subclasses draw measure and beat lines in WPF OnRender. Each one fills _rect
 * with the control's actual size, builds open stroked polylines in a StreamGeometry, freezes it
 * and draws it with MeasureLinePen or BeatLinePen from the base class. The ruler draws a short
 * measure line, the measure number and short beat ticks. The piano roll draws full-height measure
 * and beat lines. The quantize and parameter classes draw only the left-edge line. Beat lines are
 * skipped when IsHideBeatLine is set, and a time signature with a non-positive numerator or
 * denominator is drawn as 4/4.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
		public class UIMeasureRuler : UIMeasureBase
		{
			#region privateフィールド

			/// <summary>
			/// Single-slot array passed to PolyLineTo; each figure writes its end point into slot 0
			/// before the call.
			/// </summary>
			private Point[] _points = new [] {new Point()};
			private Rect _rect;
			private Point _pt;

			#endregion

			#region publicプロパティ

			/// <summary>
			/// Set from outside and only read by OnRender, which draws it at x = 2 without checking
			/// it first.
			/// </summary>
			public FormattedText FormattedNumber { private get; set; }
			#endregion
			
			#region 描画

			protected override void OnRender(DrawingContext dc)
			{
				base.OnRender(dc);

				_rect.X = 0.0;
				_rect.Y = 0.0;
				_rect.Width = ActualWidth;
				_rect.Height = ActualHeight;

				StreamGeometry geoMeasureLine = new StreamGeometry();
				using (StreamGeometryContext context = geoMeasureLine.Open())
				{
					_pt.X = _rect.TopLeft.X;
					// For a height of 30, the line starts at y = 30 - 20 = 10 and runs to the
					// bottom, so it covers the lower two thirds.
					_pt.Y = _rect.Height - _rect.Height / 1.5;
					_points[0] = _rect.BottomLeft;
					// The figure is neither filled nor closed, and the segment is stroked without
					// a smooth join, so only an open line is drawn.
					context.BeginFigure(_pt, false, false);
					context.PolyLineTo(_points, true, false);
				}
				geoMeasureLine.Freeze();
				dc.DrawGeometry(null, MeasureLinePen, geoMeasureLine);

				// 小節の番号
				_pt.X = 2;
				// For a height of 30, the number's top edge sits at y = 10.
				_pt.Y = _rect.Height / 2.0 - 5.0;
				dc.DrawText(FormattedNumber, _pt);
				// With beat lines hidden, only the measure line and the number are drawn.
				if ( IsHideBeatLine )
				{
					return;
				}

				// 拍子の情報があるので本来は必要ないが、未登録ならデフォルト値を代入しておく
				VSMTimeSigEvent timeSig = (TimeSigValue.Numer > 0 && TimeSigValue.Denom > 0) ?
					TimeSigValue : new VSMTimeSigEvent(4, 4);
				// 拍の区切り線
				geoMeasureLine = new StreamGeometry();
				using (StreamGeometryContext context = geoMeasureLine.Open())
				{
					// Starts at 1 because x = 0 is the measure line itself. For width 200 and
					// numerator 4, ticks go at x = 50, 100 and 150; numerator 1 draws none. The
					// denominator plays no part in spacing.
					for (int i = 1; i < timeSig.Numer; i++)
					{
						_pt.X = _rect.TopLeft.X + _rect.Width / timeSig.Numer * i;
						// For a height of 30, each tick runs from y = 24 to the bottom, covering
						// the lower fifth.
						_pt.Y = _rect.Height - _rect.Height / 5.0;
						_points[0].X = _pt.X;
						_points[0].Y = _rect.BottomLeft.Y;
						context.BeginFigure(_pt, false, false);
						context.PolyLineTo(_points, true, false);
					}
				}
				geoMeasureLine.Freeze();
				dc.DrawGeometry(null, BeatLinePen, geoMeasureLine);
			}
		#endregion
		}


		public class UIMeasurePianoroll : UIMeasureBase
		{
			#region privateフィールド

			private Point[] _points = new [] {new Point()};
			private Rect _rect;
			private Point _pt;

			#endregion

			#region 描画

			protected override void OnRender(DrawingContext dc)
			{
				base.OnRender(dc);

				_rect.X = 0.0;
				_rect.Y = 0.0;
				_rect.Width = ActualWidth;
				_rect.Height = ActualHeight;

				StreamGeometry geoMeasureLine = new StreamGeometry();
				using (StreamGeometryContext context = geoMeasureLine.Open())
				{
					context.BeginFigure(_rect.TopLeft, false, false);
					_points[0] = _rect.BottomLeft;
					context.PolyLineTo(_points, true, false);
				}
				geoMeasureLine.Freeze();
				dc.DrawGeometry(null, MeasureLinePen, geoMeasureLine);
				if ( IsHideBeatLine )
				{
					return;
				}

				// Same 4/4 fallback as the ruler when either part is not positive.
				VSMTimeSigEvent timeSig = (TimeSigValue.Numer > 0 && TimeSigValue.Denom > 0) ? TimeSigValue : new VSMTimeSigEvent(4, 4);
				geoMeasureLine = new StreamGeometry();
				using (StreamGeometryContext context = geoMeasureLine.Open())
				{
					for (int i = 1; i < timeSig.Numer; i++)
					{
						_pt.X = _rect.TopLeft.X + _rect.Width / timeSig.Numer * i;
						// Beat lines here span the full height, from the top to the bottom edge.
						_pt.Y = 0;
						_points[0].X = _pt.X;
						_points[0].Y = _rect.BottomLeft.Y;
						context.BeginFigure(_pt, false, false);
						context.PolyLineTo(_points, true, false);
					}
				}
				geoMeasureLine.Freeze();
				dc.DrawGeometry(null, BeatLinePen, geoMeasureLine);
			}
			#endregion
		}


		public class UIQuantizePianoroll : UIMeasureBase
		{
			#region privateフィールド

			private Point[] _points = new [] {new Point()};
			private Rect _rect;

			#endregion

			#region 描画

			protected override void OnRender(DrawingContext dc)
			{
				base.OnRender(dc);

				_rect.X = 0.0;
				_rect.Y = 0.0;
				_rect.Width = ActualWidth;
				_rect.Height = ActualHeight;

				StreamGeometry geoMeasureLine = new StreamGeometry();
				using (StreamGeometryContext context = geoMeasureLine.Open())
				{
					context.BeginFigure(_rect.TopLeft, false, false);
					_points[0] = _rect.BottomLeft;
					context.PolyLineTo(_points, true, false);
				}
				geoMeasureLine.Freeze();
				// Unlike the other classes, this edge line is stroked with BeatLinePen.
				dc.DrawGeometry(null, BeatLinePen, geoMeasureLine);
			}
			#endregion
		}


		public class UIMeasureParameter : UIMeasureBase
		{
			#region privateフィールド

			private Point[] _points = new [] {new Point()};
			private Rect _rect;

			#endregion

			#region 描画

			protected override void OnRender(DrawingContext dc)
			{
				base.OnRender(dc);

				_rect.X = 0.0;
				_rect.Y = 0.0;
				_rect.Width = ActualWidth;
				_rect.Height = ActualHeight;

				StreamGeometry geoMeasureLine = new StreamGeometry();
				using (StreamGeometryContext context = geoMeasureLine.Open())
				{
					context.BeginFigure(_rect.TopLeft, false, false);
					_points[0] = _rect.BottomLeft;
					context.PolyLineTo(_points, true, false);
				}
				geoMeasureLine.Freeze();
				// Only the measure edge is drawn; there are no beat lines.
				dc.DrawGeometry(null, MeasureLinePen, geoMeasureLine);
			}
			#endregion
		}
}
