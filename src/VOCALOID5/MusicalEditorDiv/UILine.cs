/*
 * Draws a controller curve as a step line through an ordered list of breakpoints: each value holds
 * until the next breakpoint's time, where the line jumps straight up or down. The x of each
 * breakpoint is measured from the first breakpoint's Time and scaled by WidthPerTick. Its y uses
 * the same value-to-height mapping as UIBreakPoint, so the line runs through the dot centres.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UILine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;
        private Point _ptPrev;
        private Point _ptNext;
        public List<UIBreakPoint> BreakPoints { get; set; } = new List<UIBreakPoint>();
        public Pen PenLine { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var viewHeight = (double)(ViewHeight - _bpHeight);
            var stm = new StreamGeometry();
            using (var ctx = stm.Open())
            {
                for (var i = 0; i < BreakPoints.Count; i++)
                {
                    var bp = BreakPoints[i];
                    // The first breakpoint opens an unfilled, unclosed figure at x 0.
                    if (i == 0)
                    {
                        this._ptPrev.X = 0;
                        this._ptPrev.Y = viewHeight - (bp.Value - Minimum) * (viewHeight / (Maximum - Minimum)) + (_bpHeight / 2d);
                        ctx.BeginFigure(this._ptPrev, false, false);
                    }
                    else
                    {
                        // The line first runs flat at the previous height, then straight to the
                        // new value. With breakpoints at tick 100 (value 0) and tick 140 (value
                        // 100), WidthPerTick 0.5 and viewHeight 100, the path goes (0,102.5) to
                        // (20,102.5) to (20,2.5).
                        this._ptNext.X = (bp.Time - BreakPoints[0].Time) * WidthPerTick;
                        this._ptNext.Y = this._ptPrev.Y;
                        ctx.LineTo(this._ptNext, true, false);
                        this._ptPrev = this._ptNext;
                        this._ptNext.Y = viewHeight - (bp.Value - Minimum) * (viewHeight / (Maximum - Minimum)) + (_bpHeight / 2d);
                        ctx.LineTo(this._ptNext, true, false);
                        this._ptPrev = this._ptNext;
                    }
                }
            }
            // A frozen geometry is read-only, so WPF can draw it without tracking changes.
            stm.Freeze();
            dc.DrawGeometry(null, PenLine, stm);
        }
        /// <summary>
        /// Needs at least one breakpoint, since an empty list would be indexed at -1; the result is
        /// the span in ticks from the first breakpoint to the last.
        /// </summary>
        public int GetLineLength()
        {
            return BreakPoints[BreakPoints.Count - 1].Time - BreakPoints[0].Time;
        }
        public UIBreakPoint GetHeadBreakPoint()
        {
            // Returns null for a null or empty list.
            if ((BreakPoints?.Count ?? 0) == 0)
            {
                return null;
            }
            return BreakPoints[0];
        }
        public UIBreakPoint GetTailBreakPoint()
        {
            if ((BreakPoints?.Count ?? 0) == 0)
            {
                return null;
            }
            return BreakPoints[BreakPoints.Count - 1];
        }
    }
}
