/*
 * Draws a breakpoint dot on the same value-to-height scale as UIBreakPoint, but offset along x by
 * Time times WidthPerTick. Besides Time and Value, it also holds OriginalTime and OriginalValue.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIThumbBreakPoint : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;
        private Rect _rect;
        public WIVSMMidiController Controller { get; set; }
        public int OriginalTime { get; set; }
        public int Value { get; set; }
        public int OriginalValue { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var viewHeight = (double)(ViewHeight - _bpHeight);
            // Unlike UIBreakPoint, the dot is placed at its tick offset inside the control rather
            // than at x 0.
            this._rect.X = (double)Time * WidthPerTick;
            this._rect.Y = viewHeight - (this.Value - this.Minimum) * (viewHeight / (this.Maximum - this.Minimum)) + (_bpHeight / 2d);
            this._rect.Width = 0;
            this._rect.Height = 0;
            this._rect.Inflate(_bpWidth / 2d, _bpHeight / 2d);
            EllipseGeometry geo = new EllipseGeometry();
            geo.Center = new Point(this._rect.Left + this._rect.Width / 2d, this._rect.Top + this._rect.Height / 2);
            geo.RadiusX = this._rect.Width / 2d;
            geo.RadiusY = this._rect.Height / 2d;
            dc.DrawGeometry(Background, null, geo);
        }
    }
}
