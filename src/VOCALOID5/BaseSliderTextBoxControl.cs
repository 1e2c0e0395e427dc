/*
 * Base UserControl that a derived control links to its Slider and TextBox through Initialize, and
 * whose protected handlers take those controls' events. Three flags track whether a slider change
 * comes from the user. While the thumb is held with the left button, each change raises
 * PreviewValueChanged, and release raises ValueChanged. A one-shot user change, such as a key, a
 * Ctrl+click or a text-box commit, raises ValueChanged once. RefreshUI and an unloaded control
 * raise nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class BaseSliderTextBoxControl : UserControl
    {
        /// <summary>
        /// Registered without a change callback, so setting Value raises nothing by itself.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(BaseSliderTextBoxControl));

        public static readonly DependencyProperty CtlDefValueProperty = DependencyProperty.Register(
            "CtlDefValue", typeof(double), typeof(BaseSliderTextBoxControl), new PropertyMetadata(0.0d));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            ValueChangedEventName, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseSliderTextBoxControl));

        public static readonly RoutedEvent PreviewValueChangedEvent = EventManager.RegisterRoutedEvent(
            PreviewValueChangedEventName, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseSliderTextBoxControl));

        /// <summary>
        /// These getters return literals, so the static event fields can use them while they are
        /// being registered.
        /// </summary>
        public static string ValueChangedEventName { get { return "ValueChanged"; } }
        public static string PreviewValueChangedEventName { get { return "PreviewValueChanged"; } }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double CtlDefValue
        {
            get { return (double)GetValue(CtlDefValueProperty); }
            set { SetValue(CtlDefValueProperty, value); }
        }

        /// <summary>
        /// Set only through Initialize; until then, most handlers return immediately.
        /// </summary>
        protected Slider _slider { get; private set; }
        protected TextBox _textBox { get; private set; }
        protected Action<object, RoutedEventArgs> _delegateLostFocusTextBox { get; private set; }

        /// <summary>
        /// True between a left-button press on the slider during a user operation and the next
        /// mouse-up on it.
        /// </summary>
        protected bool _captureSliderThumb = false;
        /// <summary>
        /// Set by the control's mouse-down, a key down on the thumb, and text-box lost focus;
        /// cleared by mouse-up, key up, or after one ValueChanged.
        /// </summary>
        protected bool _isUserOperation = false;
        /// <summary>
        /// True only for the span of RefreshUI, so events fired synchronously during that set are
        /// dropped.
        /// </summary>
        protected bool _isRefreshUI = false;

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public event RoutedEventHandler PreviewValueChanged
        {
            add { AddHandler(PreviewValueChangedEvent, value); }
            remove { RemoveHandler(PreviewValueChangedEvent, value); }
        }

        /// <summary>
        /// Must run before the handlers act. A null delegate makes text-box lost focus do nothing.
        /// </summary>
        public void Initialize(Slider slider, TextBox textBox, Action<object, RoutedEventArgs> delegateLostFocusTextBox)
        {
            _slider = slider;
            _textBox = textBox;
            _delegateLostFocusTextBox = delegateLostFocusTextBox;
        }

        /// <summary>
        /// Updates the control from outside without raising ValueChanged or PreviewValueChanged for
        /// that update.
        /// </summary>
        public void RefreshUI(double value)
        {
            _isRefreshUI = true;

            Value = value;

            _isRefreshUI = false;
        }

        /// <summary>
        /// Suppressed before the control is loaded and during RefreshUI.
        /// </summary>
        protected void IssueRoutedEvent(RoutedEvent routedEvent)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (_isRefreshUI)
            {
                return;
            }

            var args = new RoutedEventArgs(routedEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// As a preview (tunneling) handler on the parent, this runs before the slider's
        /// PreviewMouseDown, so _isUserOperation is already true there. Ctrl+left-click marks the
        /// event handled and moves the slider to CtlDefValue. If the slider's mouse-down handler is
        /// not reached, _captureSliderThumb stays false and the change takes the
        /// single-ValueChanged branch.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (_slider == null)
            {
                return;
            }

            _isUserOperation = true;

            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                e.Handled = true;
                _slider.Value = CtlDefValue;
            }
        }

        /// <summary>
        /// A user change while the thumb is held gives PreviewValueChanged. Any other user change
        /// gives one ValueChanged and ends the user operation. Changes made outside a user
        /// operation raise nothing.
        /// </summary>
        protected void PART_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (_isRefreshUI)
            {
                return;
            }

            if (_isUserOperation)
            {
                if (_captureSliderThumb)
                {
                    IssueRoutedEvent(PreviewValueChangedEvent);
                }
                else
                {
                    IssueRoutedEvent(ValueChangedEvent);
                    _isUserOperation = false;
                }
            }
        }

        /// <summary>
        /// Only the left button starts a hold, and only when the control's own mouse-down has
        /// already flagged a user operation.
        /// </summary>
        protected void PART_Slider_PreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            if (_slider == null)
            {
                return;
            }

            if (_isUserOperation)
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    _captureSliderThumb = true;
                }
            }
        }

        /// <summary>
        /// Ends a hold with a final ValueChanged, even if the value did not change during it.
        /// </summary>
        protected void PART_Slider_PreviewMouseUp(object sender, MouseButtonEventArgs args)
        {
            if (_slider == null)
            {
                return;
            }

            if (_captureSliderThumb)
            {
                IssueRoutedEvent(ValueChangedEvent);
                _captureSliderThumb = false;
            }

            _isUserOperation = false;
        }

        /// <summary>
        /// Enter or Escape moves focus on, which leads to xTextBox_LostFocus.
        /// </summary>
        protected void xTextBox_KeyDown(object sender, KeyEventArgs args)
        {
            if (_textBox == null)
            {
                return;
            }

            if (args.Key == Key.Enter || args.Key == Key.Escape)
            {
                _textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        protected void PART_Slider_ThumbPreviewKeyDown(object sender, RoutedEventArgs args)
        {
            if (_slider == null)
            {
                return;
            }

            _isUserOperation = true;
        }

        protected void PART_Slider_ThumbPreviewKeyUp(object sender, RoutedEventArgs args)
        {
            if (_slider == null)
            {
                return;
            }

            _isUserOperation = false;
        }

        /// <summary>
        /// The flag is set around the delegate, so a slider change it makes is reported as one
        /// ValueChanged.
        /// </summary>
        protected void xTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            if (_delegateLostFocusTextBox == null)
            {
                return;
            }

            _isUserOperation = true;
            _delegateLostFocusTextBox.Invoke(sender, args);
            _isUserOperation = false;
        }
    }
}
