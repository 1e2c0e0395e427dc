/*
 * Draws the same bottom-anchored, fixed-width bar as UIBar, mapping Value over Minimum..Maximum to
 * a height, but offsets it horizontally inside its own drawing by Time * WidthPerTick instead of
 * drawing at the left edge.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIThumbBar : UIControl
    {
        #region Fields
        const double _width = 10;

        Rect _rect;
        Point[] _points = new Point[3];
        #endregion

        #region Properties

        /// <summary>
        /// ł˛˛ű łëĹÍšÂ
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// ł˛˛ű­˙ČäŔÇ ł˛˛ű
        /// </summary>
        public int OriginalValue { get; set; }

        /// <summary>
        /// ÇÇÄˇ ĂÖĽŇ°Ş
        /// </summary>
        public int Minimum { get; set; }

        /// <summary>
        /// ÇÇÄˇ ĂÖ´ë°Ş
        /// </summary>
        public int Maximum { get; set; }

        #endregion

        #region Event
        /// <summary>
        /// ÄÁĆ®·Ń·Î·Î ±×¸®´Â ¸ń¸ń˝ş
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeight = ViewHeight;

            // The horizontal position comes from the inherited Time scaled by WidthPerTick; for
            // example, Time 480 with WidthPerTick 0.1 puts the bar at X 48.
            _rect.X = Time * WidthPerTick;
            _rect.Y = viewHeight - (Value - Minimum) * (viewHeight / (Maximum - Minimum));
            // Values at or below Minimum would give zero or negative height, so the top is held
            // one unit above the bottom.
            if (viewHeight <= _rect.Y)
                _rect.Y = viewHeight - 1;
            _rect.Width = _width;
            _rect.Height = viewHeight - _rect.Y;

            var geometry = new StreamGeometry();

            using (var gc = geometry.Open())
            {
                gc.BeginFigure(_rect.TopLeft, true, true);
                _points[0] = _rect.TopRight;
                _points[1] = _rect.BottomRight;
                _points[2] = _rect.BottomLeft;
                // The segments are unstroked, and the figure was opened as filled and closed, so
                // only the fill shows.
                gc.PolyLineTo(_points, false, true);
            }

            // Freezing makes the geometry read-only, so WPF need not track changes to it.
            geometry.Freeze();

            dc.DrawGeometry(Background, null, geometry);
        }
        #endregion
    }
}
