/*
 * Draws a right-angled connector between two break points: a horizontal run at the previous
 * point's height out to the next point's time, then a vertical run to the next point's height,
 * stroked with PenLine. BreakPointPrev and BreakPointNext must both be set before rendering.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIThumbBarLine : UIControl
    {
        #region Fields
        const double _bpWidth = 5;
        const double _bpHeight = 5;

        Point[] _points = new Point[3];
        #endregion

        #region Property
        /// <summary>
        /// ŔĚŔüşŻČ­÷Ę ŔÎ˝ş»ç˝ş
        /// </summary>
        public UIThumbBreakPoint BreakPointPrev { get; set; }

        /// <summary>
        /// ŔĚČÄşŻČ­÷Ę ŔÎ˝ş»ç˝ş
        /// </summary>
        public UIThumbBreakPoint BreakPointNext { get; set; }

        public Pen PenLine { get; set; }
        #endregion

        #region Event
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Values map into a range shrunk by the marker height and shifted down by half of it;
            // with ViewHeight 105, Minimum 0 and Maximum 100, Value 100 gives Y 2.5 and Value 0
            // gives Y 102.5, with no clamping.
            var viewHeight = ViewHeight - _bpHeight;
            _points[0].X = BreakPointPrev.Time * WidthPerTick;
            _points[0].Y = viewHeight - (BreakPointPrev.Value - BreakPointPrev.Minimum) * (viewHeight / (BreakPointPrev.Maximum - BreakPointPrev.Minimum)) + _bpHeight / 2;
            _points[2].X = BreakPointNext.Time * WidthPerTick;
            _points[2].Y = viewHeight - (BreakPointNext.Value - BreakPointNext.Minimum) * (viewHeight / (BreakPointNext.Maximum - BreakPointNext.Minimum)) + _bpHeight / 2;
            // The corner takes the next point's X and the previous point's Y, which produces the
            // step shape.
            _points[1].X = _points[2].X;
            _points[1].Y = _points[0].Y;

            dc.DrawLine(PenLine, _points[0], _points[1]);
            dc.DrawLine(PenLine, _points[1], _points[2]);
        }
        #endregion
    }
}
