using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Canvas that holds all its elements in VirtualChildren and puts into Children only those
    /// inside the viewport given by UpdateViewportLinear/Binary. An element spans Canvas.Left to
    /// Canvas.Right (or Left + Width when Right is not set) and Canvas.Top to Top + Height.
    /// Children added directly, not through AddElement, stay shown.
    /// </summary>
    public class FastCanvas : Canvas
    {
        private Rect _viewport = Rect.Empty;

        public List<UIControl> VirtualChildren { get; } = new List<UIControl>();

        public void AddElement(UIControl element)
        {
            VirtualChildren.Add(element);
            if (_viewport.IsEmpty || IsHorizontallyVisible(element, _viewport.Left, _viewport.Right))
            {
                Children.Add(element);
            }
        }

        public void RemoveElement(UIControl element)
        {
            VirtualChildren.Remove(element);
            Children.Remove(element);
        }

        public void ClearElement()
        {
            VirtualChildren.Clear();
            Children.Clear();
        }

        /// <summary>
        /// Shows the elements that overlap the horizontal range.
        /// </summary>
        public void UpdateViewportLinear(double left, double right)
        {
            _viewport = new Rect(left, 0, right - left, 0);
            RemoveShownElements();
            foreach (UIControl element in VirtualChildren)
            {
                if (IsHorizontallyVisible(element, left, right))
                {
                    Children.Add(element);
                }
            }
        }

        /// <summary>
        /// Shows the elements that overlap the rectangle.
        /// </summary>
        public void UpdateViewportLinear(Rect viewport)
        {
            _viewport = viewport;
            RemoveShownElements();
            foreach (UIControl element in VirtualChildren)
            {
                if (IsHorizontallyVisible(element, viewport.Left, viewport.Right) && IsVerticallyVisible(element, viewport.Top, viewport.Bottom))
                {
                    Children.Add(element);
                }
            }
        }

        /// <summary>
        /// For VirtualChildren sorted by left edge: finds the first element at or after the
        /// viewport's left by binary search and shows the elements from one before it up to the
        /// viewport's right.
        /// </summary>
        public void UpdateViewportBinary(Rect viewport)
        {
            _viewport = viewport;
            RemoveShownElements();
            int low = 0;
            int high = VirtualChildren.Count;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (GetLeft(VirtualChildren[mid]) < viewport.Left)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            for (int i = System.Math.Max(low - 1, 0); i < VirtualChildren.Count; i++)
            {
                UIControl element = VirtualChildren[i];
                if (viewport.Right < GetLeft(element))
                {
                    break;
                }
                Children.Add(element);
            }
        }

        /// <summary>
        /// Takes the VirtualChildren out of Children and keeps the other children.
        /// </summary>
        private void RemoveShownElements()
        {
            var virtualChildren = new HashSet<UIElement>(VirtualChildren);
            var others = new List<UIElement>();
            foreach (UIElement child in Children)
            {
                if (!virtualChildren.Contains(child))
                {
                    others.Add(child);
                }
            }
            Children.Clear();
            foreach (UIElement child in others)
            {
                Children.Add(child);
            }
        }

        private static new double GetLeft(UIElement element)
        {
            double left = Canvas.GetLeft(element);
            return double.IsNaN(left) ? 0 : left;
        }

        private static bool IsHorizontallyVisible(UIControl element, double left, double right)
        {
            double elementLeft = GetLeft(element);
            double elementRight = Canvas.GetRight(element);
            if (double.IsNaN(elementRight))
            {
                elementRight = elementLeft + (double.IsNaN(element.Width) ? 0 : element.Width);
            }
            return elementLeft <= right && left <= elementRight;
        }

        private static bool IsVerticallyVisible(UIControl element, double top, double bottom)
        {
            double elementTop = Canvas.GetTop(element);
            if (double.IsNaN(elementTop))
            {
                elementTop = 0;
            }
            double elementBottom = elementTop + (double.IsNaN(element.Height) ? 0 : element.Height);
            return elementTop <= bottom && top <= elementBottom;
        }
    }
}
