/*
 * Draws a repeat start or end flag as a filled outline and hit-tests it. OnRender mirrors the
 * shape horizontally: the start flag is anchored at the bottom-left with its pennant pointing
 * right, and the end flag is anchored at the bottom-right. IsHit compares in tick units rather
 * than pixels. It tests a box _hitMargin ticks wide, centered on Time, against the pointer's x
 * converted to a tick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// リピートマーカー
    /// </summary>
    public class UIRepeatMarker : Control
    {
        #region フィールド

        // 三角形の高さ
        private const double _flagHeight = 6;

        // マーカー当たり判定ヒットマージン
        private const int    _hitMargin  = 40;

        // 三角形の描画用座標を格納する配列
        private Point[] _pt4 = new Point[4];

        // 三角形の左上座標
        private Point   _pt;

        // マーカーのサイズ
        private Rect    _rect;
        /// <summary>
        /// A 1×1 rectangle holding the pointer, with x in ticks and y in pixels.
        /// </summary>
        private Rect    _rectHit;

        #endregion

        #region プロパティなど

        public bool IsStartMarker { get; set; }

        public int Time { get; set; }

        #endregion

        /// <summary>
        /// 描画するのよ。
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // マーカーは左右対称なので、描画位置計算に工夫を入れる

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext c = geometry.Open())
            {
                // Example with ActualWidth 12 and ActualHeight 20. The start flag traces (0,20),
                // (0,0), (12,6), (4,6), (4,20). The end flag mirrors it: (12,20), (12,0), (0,6),
                // (8,6), (8,20).
                if (IsStartMarker)
                {
                    _pt.X = 0;
                    _pt.Y = ActualHeight;

                    _pt4[0].X = 0;
                    _pt4[0].Y = 0;

                    _pt4[1].X = ActualWidth;
                    _pt4[1].Y = _flagHeight;

                    _pt4[2].X = ActualWidth / 3;
                    _pt4[2].Y = _flagHeight;

                    _pt4[3].X = ActualWidth / 3;
                    _pt4[3].Y = ActualHeight;
                }
                else
                {
                    _pt.X = ActualWidth;
                    _pt.Y = ActualHeight;

                    _pt4[0].X = ActualWidth;
                    _pt4[0].Y = 0;

                    _pt4[1].X = 0;
                    _pt4[1].Y = _flagHeight;

                    _pt4[2].X = ActualWidth / 3 * 2;
                    _pt4[2].Y = _flagHeight;

                    _pt4[3].X = ActualWidth / 3 * 2;
                    _pt4[3].Y = ActualHeight;
                }

                // The figure is filled and closed, so the last point joins back to the starting
                // bottom corner.
                c.BeginFigure(_pt, true, true);
                c.PolyLineTo(_pt4, false, true);
            }
            // Freezing makes the geometry read-only before it is drawn.
            geometry.Freeze();

            dc.DrawGeometry(Background, null, geometry);
        }
        /// <summary>
        /// <para>マウスがこの三角形に重なっているか調べるの。</para>
        /// <para>ブロックの当たり判定が細かすぎるとしんどいので、事前にRectで衝突検出するのよ。</para>
        /// </summary>
        public bool IsHit(MusicalEditorViewModel vm, Point pt)
        {
            // _hitMargin / 2 is 20. A marker at Time 960 accepts pointer ticks 940 to 980 over the
            // full height.
            _rect.X      = Time - _hitMargin / 2;
            _rect.Y      = 0;
            _rect.Width  = _hitMargin;
            _rect.Height = ActualHeight;

            _rectHit.X      = vm.CalcViewPositionToTick(pt.X, true); // _rect.Xと同じ単位、Tickで出さないとマーカー側が判定外になる
            _rectHit.Y      = pt.Y;
            _rectHit.Width  = 1;
            _rectHit.Height = 1;

            // マーカーの範囲内であればヒット
            return _rectHit.IntersectsWith(_rect);

        }
    }
}
