/*
 * Adorner that marks an insertion point on a header element with a 2-pixel green bar stretched
 * across its width. The bar sits at the element's top edge or, when isShowBottom is true, at its
 * bottom edge, inside a Grid added to the base class's AdornerVisual.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// Headerのドラッグと挿入位置を表示するアドーナアへの挿入位置を表示するアドーナクラス
    /// </summary>
    public class HeaderInsertionAdorner : ControlAdornerBase
    {
        private readonly Grid _insertionCursor;

        public HeaderInsertionAdorner(UIElement adornedElement, bool isShowBottom = false) : base(adornedElement)
        {
            _insertionCursor = new Grid();

            var rectangle = new Rectangle()
            {
                Fill = new SolidColorBrush(Colors.Green),
                Height = 2
            };
            _insertionCursor.Children.Add(rectangle);
            AdornerVisual.Children.Add(_insertionCursor);

            _insertionCursor.HorizontalAlignment = HorizontalAlignment.Stretch;
            _insertionCursor.VerticalAlignment = isShowBottom ? VerticalAlignment.Bottom : VerticalAlignment.Top;
        }
    }
}
