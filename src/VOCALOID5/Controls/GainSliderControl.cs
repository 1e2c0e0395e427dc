using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.Controls
{
    /// <summary>
    /// The gain slider of the gain effect panel. Value moves live; DefinitiveValue follows it when
    /// a thumb drag ends, or at once for a change made without dragging.
    /// </summary>
    public class GainSliderControl : Slider
    {
        public static readonly DependencyProperty DefinitiveValueProperty =
            DependencyProperty.Register("DefinitiveValue", typeof(double), typeof(GainSliderControl));

        public double DefinitiveValue
        {
            get => (double)GetValue(DefinitiveValueProperty);
            set => SetValue(DefinitiveValueProperty, value);
        }

        private bool _dragging;

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            _dragging = true;
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            _dragging = false;
            DefinitiveValue = Value;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (!_dragging)
            {
                DefinitiveValue = newValue;
            }
        }
    }
}
