using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Shows translucent images of dragged controls over the adorned element. The images are
    /// stacked in the given order, and the point pressed in the controls follows the screen
    /// position given to SetScreenPosition.
    /// </summary>
    public class DragUserControlAdorner : Adorner
    {
        private readonly StackPanel _images = new StackPanel();
        private readonly Point _ptDown;
        private AdornerLayer _layer;
        private Point _position;

        public DragUserControlAdorner(UIElement adornedElement, IEnumerable<UserControl> controls, Point ptDown)
            : base(adornedElement)
        {
            _ptDown = ptDown;
            IsHitTestVisible = false;
            bool first = true;
            foreach (var control in controls)
            {
                if (first)
                {
                    // Starts where the first control is, so the images first cover the originals.
                    _position = control.TranslatePoint(new Point(0, 0), adornedElement);
                    first = false;
                }
                _images.Children.Add(new Rectangle
                {
                    Width = control.ActualWidth,
                    Height = control.ActualHeight,
                    Fill = new VisualBrush(control),
                    Opacity = 0.5,
                });
            }
            AddVisualChild(_images);

            _layer = AdornerLayer.GetAdornerLayer(adornedElement);
            _layer?.Add(this);
        }

        /// <summary>
        /// Moves the images so that the pressed point sits at the given screen position.
        /// </summary>
        public void SetScreenPosition(Point screenPosition)
        {
            Point pt = AdornedElement.PointFromScreen(screenPosition);
            _position = new Point(pt.X - _ptDown.X, pt.Y - _ptDown.Y);
            InvalidateArrange();
        }

        /// <summary>
        /// Removes the images from the adorner layer.
        /// </summary>
        public void Detach()
        {
            _layer?.Remove(this);
            _layer = null;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return _images;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _images.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _images.Arrange(new Rect(_position, _images.DesiredSize));
            return finalSize;
        }
    }
}
