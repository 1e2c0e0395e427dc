/*
 * Draws a step line through a list of UIThumbBreakPoint values, with the same geometry as UILine:
 * it starts at x 0 for the first point and, for each later point, runs flat at the previous height
 * to the point's scaled tick offset, then straight to its value. Head and tail accessors return
 * null when the list is null or empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIThumbLine : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;
        private Point _ptPrev;
        private Point _ptNext;
        public List<UIThumbBreakPoint> BreakPoints { get; set; } = new List<UIThumbBreakPoint>();
        public Pen PenLine { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The 5 px taken from ViewHeight matches the dot mapping, so the line passes through
            // the dot centres.
            var viewHeight = (double)(ViewHeight - _bpHeight);
            var stm = new StreamGeometry();
            using (var ctx = stm.Open())
            {
                for (var i = 0; i < BreakPoints.Count; i++)
                {
                    var bp = BreakPoints[i];
                    if (i == 0)
                    {
                        this._ptPrev.X = 0;
                        this._ptPrev.Y = viewHeight - (bp.Value - Minimum) * (viewHeight / (Maximum - Minimum)) + (_bpHeight / 2d);
                        ctx.BeginFigure(this._ptPrev, false, false);
                    }
                    else
                    {
                        // x is measured from the first point; with ticks 200 and 260 and
                        // WidthPerTick 2, the second point is at x 120.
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
            // Freezing makes the finished geometry read-only before it is drawn.
            stm.Freeze();
            dc.DrawGeometry(null, PenLine, stm);
        }
        public int GetLineLength()
        {
            // Unlike UILine, an empty list gives 0 here instead of indexing at -1; a single
            // breakpoint also gives 0.
            if (BreakPoints.Count < 1)
            {
                return 0;
            }
            return BreakPoints[BreakPoints.Count - 1].Time - BreakPoints[0].Time;
        }
        public UIThumbBreakPoint GetHeadBreakPoint()
        {
            // Returns null for a null or empty list.
            if ((BreakPoints?.Count ?? 0) == 0)
            {
                return null;
            }
            return BreakPoints[0];
        }
        public UIThumbBreakPoint GetTailBreakPoint()
        {
            if ((BreakPoints?.Count ?? 0) == 0)
            {
                return null;
            }
            return BreakPoints[BreakPoints.Count - 1];
        }
    }
}
