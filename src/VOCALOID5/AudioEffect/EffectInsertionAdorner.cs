using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
    /// <summary>
    /// Marks where a dragged effect will be dropped: a line on the left edge of the adorned
    /// effect, or on its right edge when isAfter is true. It adds itself to the adorner layer.
    /// </summary>
    public class EffectInsertionAdorner : Adorner
    {
        private static readonly Pen _pen = CreatePen();
        private readonly bool _isAfter;
        private AdornerLayer _layer;

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.White, 2.0);
            pen.Freeze();
            return pen;
        }

        public EffectInsertionAdorner(UIElement adornedElement, bool isAfter) : base(adornedElement)
        {
            _isAfter = isAfter;
            IsHitTestVisible = false;
            _layer = AdornerLayer.GetAdornerLayer(adornedElement);
            _layer?.Add(this);
        }

        public void Detach()
        {
            _layer?.Remove(this);
            _layer = null;
        }

        protected override void OnRender(DrawingContext dc)
        {
            Size size = AdornedElement.RenderSize;
            double x = _isAfter ? size.Width : 0.0;
            dc.DrawLine(_pen, new Point(x, 0.0), new Point(x, size.Height));
        }
    }
}
