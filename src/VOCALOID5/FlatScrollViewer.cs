using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// The flat-styled ScrollViewer. HorizontalDragScroll is the x of a drag inside the content;
    /// a position outside the viewport scrolls it into view.
    /// </summary>
    public class FlatScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty HorizontalDragScrollProperty = DependencyProperty.Register(
            "HorizontalDragScroll", typeof(double), typeof(FlatScrollViewer),
            new PropertyMetadata(0.0, (d, e) => (d as FlatScrollViewer)?.HorizontalDragScrollChanged((double)e.NewValue)));

        public double HorizontalDragScroll
        {
            get { return (double)GetValue(HorizontalDragScrollProperty); }
            set { SetValue(HorizontalDragScrollProperty, value); }
        }

        private void HorizontalDragScrollChanged(double pos)
        {
            if (HorizontalOffset + ViewportWidth < pos)
            {
                ScrollToHorizontalOffset(pos - ViewportWidth);
            }
            else if (pos < HorizontalOffset)
            {
                ScrollToHorizontalOffset(pos);
            }
        }
    }
}
