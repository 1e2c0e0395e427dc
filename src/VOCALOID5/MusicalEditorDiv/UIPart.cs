/*
 * A control that draws a miniature part as a rounded rectangle filled with Background over its
 * whole bounds. IsHit tests a point in view coordinates against the part's full span. IsHitEdge
 * tests against a strip _hitMargin wide centered on the left or right edge. Both reuse _rect and
 * _rectHit, and the hit tests overwrite the _rect that OnRender also fills.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// ミニチュア表示されるパートの基本クラスです。
    /// </summary>
    public class UIPart : Control
    {
        #region フィールド

        // 当たり判定

        // ヒットマージン
        private const int _hitMargin = 10;

        // パートのサイズ
        private Rect   _rect;
        /// <summary>
        /// A 1×1 rectangle at the pointer, used for the hit test against _rect.
        /// </summary>
        private Rect   _rectHit;

        #endregion

        #region プロパティなど

        // WIVSMMidiPartのインスタンス
        public VSM.WIVSMMidiPart Part { get; set; }

        // ここは上流の時刻です
        public int Time { get; set; }

        // ここは上流の時刻です
        public int Length { get; set; }

        #endregion

        /// <summary>
        /// 描画するのよ。
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Drawing uses local coordinates, so the rectangle always starts at 0,0.
            _rect.X      = 0;
            _rect.Y      = 0;
            _rect.Width  = ActualWidth;
            _rect.Height = ActualHeight;

            dc.DrawRoundedRectangle(Background, null, _rect, 1.0f, 1.0f);
        }

        /// <summary>
        /// <para>マウスがこのブロックに重なっているか調べるの。</para>
        /// <para>ブロックの当たり判定が細かすぎるとしんどいので、事前にRectで衝突検出するのよ。</para>
        /// </summary>
        public bool IsHit(MusicalEditorViewModel vm, Point pt)
        {
            // Time and Length are both passed through CalcTickToViewPosition. The height is the
            // control's own ActualHeight, and the y offset is 0.
            _rect.X      = vm.CalcTickToViewPosition(Time);
            _rect.Y      = 0;
            _rect.Width  = vm.CalcTickToViewPosition(Length);
            _rect.Height = ActualHeight;

            // IntersectsWith is true when the rectangles overlap or touch, so a point exactly on
            // the part's boundary counts as a hit.
            _rectHit.X      = pt.X;
            _rectHit.Y      = pt.Y;
            _rectHit.Width  = 1;
            _rectHit.Height = 1;

            // このパートの範囲内であればヒット
            return _rectHit.IntersectsWith(_rect);
        }

        /// <summary>
        /// <para>マウスがこのブロックの左右端に重なっているか調べるの。</para>
        /// <para>ブロックの当たり判定が細かすぎるとしんどいので、事前にRectで衝突検出するのよ。</para>
        /// </summary>
        public bool IsHitEdge(MusicalEditorViewModel vm, Point pt, bool isLeft)
        {
            // _hitMargin / 2 is integer 5. If the chosen edge maps to view x 200, the strip spans
            // x 195 to 205. The right edge uses Time + Length in ticks before conversion.
            _rect.X = isLeft ? vm.CalcTickToViewPosition(Time) - _hitMargin / 2
                             : vm.CalcTickToViewPosition(Time + Length) - _hitMargin / 2;
            _rect.Y = 0;
            _rect.Width = _hitMargin;
            _rect.Height = ActualHeight;

            _rectHit.X      = pt.X;
            _rectHit.Y      = pt.Y;
            _rectHit.Width  = 1;
            _rectHit.Height = 1;

            // このパートの範囲内であればヒット
            return _rectHit.IntersectsWith(_rect);
        }
    }
}
