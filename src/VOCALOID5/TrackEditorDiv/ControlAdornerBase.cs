/*
 * Overlays controls on an element. Constructing the adorner adds it to the element's adorner
 * layer. Its one Grid is the only visual child, sized to the adorned element. Detach removes the
 * adorner from the same layer it was added to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// 要素の上にコントロールを重ねて表示するアドーナの基底。生成時にアドーナレイヤへ追加され、Detach で外れる
    /// </summary>
    public class ControlAdornerBase : Adorner
    {
        private readonly AdornerLayer _layer;

        /// <summary>
        /// 表示するコントロールを置くグリッド（装飾対象と同じ大きさ）
        /// </summary>
        protected Grid AdornerVisual { get; } = new Grid();

        public ControlAdornerBase(UIElement adornedElement) : base(adornedElement)
        {
            // Hit testing is off, so clicks on the overlay reach the adorned element beneath it.
            IsHitTestVisible = false;
            AddVisualChild(AdornerVisual);
            _layer = AdornerLayer.GetAdornerLayer(adornedElement);
            // When no adorner layer lies above the element, _layer stays null: the adorner is
            // never shown and Detach does nothing.
            _layer?.Add(this);
        }

        public void Detach()
        {
            _layer?.Remove(this);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => AdornerVisual;

        protected override Size MeasureOverride(Size constraint)
        {
            AdornerVisual.Measure(constraint);
            // Reports the adorned element's rendered size rather than the grid's wish, so
            // ArrangeOverride gives the grid exactly the element's area.
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            AdornerVisual.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
