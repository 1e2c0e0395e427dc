/*
 * Draws one controller breakpoint as a 5-by-5 dot whose height depends on where Value lies between
 * Minimum and Maximum. Rendering puts the dot at local x 0. The two hit tests rebuild the dot's
 * box in a space whose x is in ticks and whose y is in pixels, so any rectangle or point given to
 * them must be in that space.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    public class UIBreakPoint : UIControl
    {
        private const double _bpWidth = 5;
        private const double _bpHeight = 5;
        private Rect _rect;
        private Rect _rectHit;
        public WIVSMMidiController Controller { get; set; }
        public int Value { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public bool IsLast { get; set; }
        public bool IsSelected { get; set; }
        public UIBreakPoint() : base()
        {
            Width = _bpWidth;
            Height = _bpHeight;
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Reserving 5 px keeps the whole dot inside: Value = Maximum centres it at 2.5 (top
            // edge 0) and Minimum at viewHeight + 2.5 (bottom edge at ViewHeight). With ViewHeight
            // 105, range 0..100 and Value 50, the centre is at 52.5.
            var viewHeight = (double)(ViewHeight - _bpHeight);
            this._rect.X = 0;
            this._rect.Y = viewHeight - (this.Value - this.Minimum) * (viewHeight / (this.Maximum - this.Minimum)) + (_bpHeight / 2d);
            this._rect.Width = 0;
            this._rect.Height = 0;
            // Inflating a zero-size rect by half the width and height in each direction gives a
            // 5x5 box centred on the computed point.
            this._rect.Inflate(_bpWidth / 2d, _bpHeight / 2d);
            EllipseGeometry geo = new EllipseGeometry();
            geo.Center = new Point(this._rect.Left + this._rect.Width / 2d, this._rect.Top + this._rect.Height / 2);
            geo.RadiusX = this._rect.Width / 2d;
            geo.RadiusY = this._rect.Height / 2d;
            dc.DrawGeometry(Background, null, geo);
        }

        // Rectの当たり判定(包含関係)
        public bool IsHitInside(MusicalEditorViewModel vm, Rect targetRect, double viewHeight)
        {
            // A control that has never been laid out (ActualHeight 0) never counts as hit.
            if (ActualHeight == 0)
            {
                return false;
            }
            // The 5 px dot width is converted to ticks, so the box is centred on Time and is that
            // wide on the tick axis.
            var wid = vm.CalcViewPositionToTick(_bpWidth, true);
            _rect.X = (Time - (wid / 2));
            _rect.Y = viewHeight - viewHeight / (Maximum - Minimum) * (Value - Minimum) - (_bpHeight / 2d);
            _rect.Width = wid;
            _rect.Height = _bpHeight;
            return targetRect.IntersectsWith(_rect);
        }

        // ポイントの当たり判定
        public bool IsHit(MusicalEditorViewModel vm, Point targetPt, double viewHeight)
        {
            if (ActualHeight == 0)
            {
                return false;
            }
            var wid = vm.CalcViewPositionToTick(_bpWidth, true);
            _rect.X = (Time - (wid / 2));
            _rect.Y = viewHeight - viewHeight / (Maximum - Minimum) * (Value - Minimum) - (_bpHeight / 2d);
            _rect.Width = wid;
            _rect.Height = _bpHeight;
            // The pointer's x is converted to a tick and tested as a 1x1 probe against the same
            // box.
            this._rectHit.X = vm.CalcViewPositionToTick(targetPt.X, true);
            this._rectHit.Y = targetPt.Y;
            this._rectHit.Width = 1;
            this._rectHit.Height = 1;
            return this._rectHit.IntersectsWith(_rect);
        }
    }
}
