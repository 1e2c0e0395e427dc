/*
 * Draws the label at the left end of a bar line. It fills a 36 by 15 box with Background, centred
 * vertically, and strokes a half-pixel-offset vertical edge line with EdgeLinePen. It then draws
 * the FormattedTimeSig text centred across the box width, applying this control's FontSize and
 * Foreground on every render. FormattedTimeSig is write-only and has to be assigned before the
 * control renders.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Ralleria.VOCALOID.VSM;


    /// <summary>
    /// 小節線左端部分の表示用コントロール
    /// </summary>
    public class UITimeSig : Control
    {
        /// <summary>
        /// 描画用矩形
        /// </summary>
        private Rect _rect = new Rect();

        /// <summary>
        /// ４角形頂点
        /// </summary>
        private Point[] _pt3 = new Point[3];

        /// <summary>
        /// 縦線頂点
        /// </summary>
        private Point[] _pt2 = new Point[2];

        /// <summary>
        /// テキスト描画位置
        /// </summary>
        private Point _pt = new Point();

        /// <summary>
        /// 前部の拍子記号
        /// </summary>
        public WIVSMTimeSig TimeSig { get; set; }

        /// <summary>
        /// 境界線
        /// </summary>
        public Pen EdgeLinePen { private get; set; }

        /// <summary>
        /// 描画用書式付きテキスト
        /// </summary>
        public FormattedText FormattedTimeSig { private get; set; }

        /// <summary>
        /// 選択されているかどうか
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 描画関数
        /// </summary>
        /// <param name="dc">描画コンテキスト</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double width = 36;
            double height = 15;

            _rect.X = 0;
            // The box is centred vertically: with ActualHeight 25, the 15-high box starts at Y 5.
            _rect.Y = (this.ActualHeight - height) / 2;
            _rect.Width = width;
            _rect.Height = height;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // A closed, filled outline through the four corners in the order top-left,
                // top-right, bottom-right, bottom-left.
                ctx.BeginFigure(_rect.TopLeft, true, true);
                _pt3[0] = _rect.TopRight;
                _pt3[1] = _rect.BottomRight;
                _pt3[2] = _rect.BottomLeft;
                ctx.PolyLineTo(_pt3, false, true);
            }

            geometry.Freeze();
            dc.DrawGeometry(this.Background, null, geometry);

            {
                StreamGeometry geometry2 = new StreamGeometry();
                using (StreamGeometryContext ctx2 = geometry2.Open())
                {
                    ctx2.BeginFigure(_rect.TopLeft, true, true);
                    _pt2[0] = _rect.TopLeft;
                    _pt2[1] = _rect.BottomLeft;
                    // Shifting the left edge by half a pixel puts a one-pixel pen on a single
                    // pixel column instead of spreading it across two.
                    _pt2[0].X += 0.5;
                    _pt2[1].X += 0.5;
                    ctx2.PolyLineTo(_pt2, true, true);
                }
                geometry2.Freeze();
                dc.DrawGeometry(null, this.EdgeLinePen, geometry2);

                // Font size and brush are applied to the shared FormattedText on every render, so
                // a changed FontSize or Foreground shows without rebuilding the text.
                FormattedTimeSig.SetFontSize(FontSize);
                FormattedTimeSig.SetForegroundBrush(Foreground);

                // Centred horizontally in the 36-pixel box: text 20 pixels wide starts at X 8. Y
                // is a fixed 2 pixels from the top of the control, not from the top of the box.
                _pt.X = (_rect.Width - FormattedTimeSig.Width) / 2;
                _pt.Y = 2;
                dc.DrawText(FormattedTimeSig, _pt);
            }
        }

    }
}
