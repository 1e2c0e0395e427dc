using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// Marks where a dragged effect will be dropped: a line on the left edge of the adorned
    /// effect, or on its right edge when isAfter is true.
    /// </summary>
    public class EffectInsertionAdorner : ControlAdornerBase
    {
        private static readonly Pen _pen = CreatePen();
        private readonly bool _isAfter;

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.White, 2.0);
            pen.Freeze();
            return pen;
        }

        public EffectInsertionAdorner(UIElement adornedElement, bool isAfter) : base(adornedElement)
        {
            _isAfter = isAfter;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Size size = AdornedElement.RenderSize;
            double x = _isAfter ? size.Width : 0.0;
            dc.DrawLine(_pen, new Point(x, 0.0), new Point(x, size.Height));
        }
    }
}
