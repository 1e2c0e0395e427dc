/*
 * Draws a fixed-width vertical bar whose filled height is proportional to Value within
 * Minimum..Maximum, anchored to the bottom of ViewHeight. Each OnRender rebuilds a closed
 * rectangle geometry from the reused _rect and _points fields and fills it with Background.
 */
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIBar : UIControl
    {
        #region Fields
        const double _width = 10;

        /// <summary>
        /// Kept as fields and overwritten on every render, so no new Rect or point array is
        /// allocated per frame.
        /// </summary>
        Rect _rect;
        Point[] _points = new Point[3];
        #endregion

        #region Properties

        /// <summary>
        /// Ű°˙
        /// </summary>
        public WIVSMNote Note { get; set; }

        /// <summary>
        /// ł˛˛ű łëĹÍšÂ
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// ÇÇÄˇ ĂÖĽŇ°Ş
        /// </summary>
        public int Minimum { get; set; }

        /// <summary>
        /// ÇÇÄˇ ĂÖ´ë°Ş
        /// </summary>
        public int Maximum { get; set; }

        /// <summary>
        /// ¸¶Áö¸· ľňĆĽşę İ÷ŔÎÁö
        /// </summary>
        public bool IsLast { get; set; }

        /// <summary>
        /// ľňĆĽşęŔ» ĽöĽ±ÇĘ
        /// </summary>
        public bool IsSelected { get; set; }
        #endregion

        #region Constructor
        public UIBar()
        {
            // Only the width is fixed here; the drawing is sized from ViewHeight, not from this
            // Height.
            Width = _width;
            Height = 0;
        }
        #endregion

        #region Event
        /// <summary>
        /// ÄÁĆ®·Ń·Î·Î ±×¸®´Â 
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var viewHeight = ViewHeight;

            _rect.X = 0;
            // Maps Value to a top edge measured up from the view bottom; with ViewHeight 100,
            // Minimum 0, Maximum 100 and Value 25, Y is 75 and the bar is 25 tall.
            _rect.Y = viewHeight - (Value - Minimum) * (viewHeight / (Maximum - Minimum));
            // At or below Minimum, Y reaches the bottom, so it is pulled up to leave a bar one
            // unit high instead of none.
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
                gc.PolyLineTo(_points, false, true);
            }

            geometry.Freeze();

            // With a null pen only the fill is painted, with no outline.
            dc.DrawGeometry(Background, null, geometry);
        }
        #endregion
    }
}
