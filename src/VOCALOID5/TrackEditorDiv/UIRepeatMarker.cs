/*
 * Draws a flag-shaped repeat start or end marker and tests whether a view point falls on it.
 * OnRender builds one closed, filled polygon from the control's size, mirrored for the end marker.
 * IsHit does not use that shape; it uses a band 10 pixels wide centred on the view position of
 * Time, as converted by the TrackEditorViewModel passed in.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;


    /// <summary>
    /// 繰り返し再生用マーカー
    /// </summary>
    public class UIRepeatMarker : Control
    {
        /// <summary>
        /// フラグの高さ（ピクセル）
        /// </summary>
        private const double _flagHeight = 6;

        /// <summary>
        /// 当たり判定のマージン（ピクセル）
        /// </summary>
        private const int _hitMargin = 10;

        /// <summary>
        /// 開始位置かどうか
        /// </summary>
        public bool IsStartMarker { get; set; }

        /// <summary>
        /// 位置（Tick）
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// マーカー頭の位置
        /// </summary>
        private Point _pt = new Point();

        /// <summary>
        /// マーカー部分
        /// </summary>
        private Point[] _pt4 = new Point[4];

        /// <summary>
        /// マーカーの描画エリア
        /// </summary>
        private Rect _rect = new Rect();

        /// <summary>
        /// 判定領域
        /// </summary>
        private Rect _rectHit = new Rect();

        /// <summary>
        /// 描画メソッド
        /// </summary>
        /// <param name="dc">描画コンテキスト</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // Start marker, with the pole on the left. With ActualWidth 12 and ActualHeight 20
                // the outline runs (0,20), (0,0), (12,6), (4,6), (4,20) and closes back to the
                // start. The flag's tip points right, and the pole takes a third of the width.
                if (IsStartMarker)
                {
                    _pt.X = 0;
                    _pt.Y = this.ActualHeight;
                    _pt4[0].X = 0;
                    _pt4[0].Y = 0;
                    _pt4[1].X = this.ActualWidth;
                    _pt4[1].Y = _flagHeight;
                    _pt4[2].X = this.ActualWidth / 3;
                    _pt4[2].Y = _flagHeight;
                    _pt4[3].X = this.ActualWidth / 3;
                    _pt4[3].Y = this.ActualHeight;
                }
                else
                {
                    // The end marker is the mirror image. At the same 12 by 20 size the outline is
                    // (12,20), (12,0), (0,6), (8,6), (8,20), so the tip points left and the pole
                    // is in the right third.
                    _pt.X = this.ActualWidth;
                    _pt.Y = this.ActualHeight;
                    _pt4[0].X = this.ActualWidth;
                    _pt4[0].Y = 0;
                    _pt4[1].X = 0;
                    _pt4[1].Y = _flagHeight;
                    _pt4[2].X = this.ActualWidth * 2 / 3;
                    _pt4[2].Y = _flagHeight;
                    _pt4[3].X = this.ActualWidth * 2 / 3;
                    _pt4[3].Y = this.ActualHeight;
                }
                // The figure is filled and closed, and its segments are not stroked; with no pen
                // passed to DrawGeometry, only the Background fill shows.
                ctx.BeginFigure(_pt, true, true);
                ctx.PolyLineTo(_pt4, false, true);
            }

            // Freezing makes the finished geometry read-only before it is handed to the drawing
            // context.
            geometry.Freeze();
            dc.DrawGeometry(this.Background, null, geometry);
        }

        /// <summary>
        /// 判定
        /// </summary>
        /// <param name="vm">モデル参照</param>
        /// <param name="pt">判定位置</param>
        /// <returns>判定結果</returns>
        public bool IsHit(TrackEditorViewModel vm, Point pt)
        {
            // The hit band spans 5 pixels either side of the marker's tick position (10 / 2 in
            // integer arithmetic) over the full control height, and the probe is a 1 by 1
            // rectangle at pt. For example, a Time mapped to 200 gives the band 195..205, so a
            // point at x 203 hits and one at x 210 misses. The band's X is in view coordinates, so
            // pt has to be in that same space.
            _rect.X = vm.CalcTickToViewPosition(this.Time) - (_hitMargin / 2);
            _rect.Y = 0;
            _rect.Width = _hitMargin;
            _rect.Height = this.ActualHeight;
            _rectHit.X = pt.X;
            _rectHit.Y = pt.Y;
            _rectHit.Width = 1;
            _rectHit.Height = 1;
            return _rectHit.IntersectsWith(_rect);
        }
    }
}
