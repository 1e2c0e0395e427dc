/*
 * A knob-style Slider that keeps two values: ValuePreview moves while the template thumb is
 * dragged, and Value takes it over when the thumb gets a mouse or key release. Every change of
 * Value is copied back into ValuePreview. OnApplyTemplate wires the thumb and text box found in
 * the template. The drag handler and the text box handlers are virtual, so subclasses can replace
 * them. Typed text reaches Value only through the text box's LostFocus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// A Slider drawn as a knob with a text box. Dragging the template thumb moves ValuePreview,
    /// and Value takes it when the mouse or key is released. Subclasses bind the text box and
    /// handle its keys and focus loss. The template comes from the theme (style key KnobTextSlider).
    /// </summary>
    [TemplatePart(Name = _c_nameDrugThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = _c_nameValueTextbox, Type = typeof(TextBox))]
    public class KnobTextSlider : Slider
    {
        /// <summary>
        /// Template part names; if a template lacks either part, the matching field stays null and
        /// that feature stays unhooked.
        /// </summary>
        private const string _c_nameDrugThumb = "PART_DrugRLEDThumb";
        private const string _c_nameValueTextbox = "PART_ValueTextbox";

        private Thumb _thumb;
        /// <summary>
        /// Protected so subclasses can read and rewrite the text box that the template supplies.
        /// </summary>
        protected TextBox _valueTextbox;

        public static readonly DependencyProperty ValuePreviewProperty = DependencyProperty.Register(
            "ValuePreview", typeof(double), typeof(KnobTextSlider));

        /// <summary>
        /// Default 0.01, so a 100-pixel drag moves the value by 1.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty = DependencyProperty.Register(
            "Sensitivity", typeof(double), typeof(KnobTextSlider), new PropertyMetadata(0.01d));

        /// <summary>
        /// The default of 0 turns snapping off in the drag handler.
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty = DependencyProperty.Register(
            "Resolution", typeof(double), typeof(KnobTextSlider));

        /// <summary>
        /// Raised only from a drag step, not when a change of Value is copied into ValuePreview.
        /// </summary>
        public static readonly RoutedEvent ValuePreviewChangedUserEvent = EventManager.RegisterRoutedEvent(
            "ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(KnobTextSlider));

        public double ValuePreview
        {
            get { return (double)GetValue(ValuePreviewProperty); }
            set { SetValue(ValuePreviewProperty, value); }
        }

        /// <summary>
        /// Value change per dragged pixel.
        /// </summary>
        public double Sensitivity
        {
            get { return (double)GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        public double Resolution
        {
            get { return (double)GetValue(ResolutionProperty); }
            set { SetValue(ResolutionProperty, value); }
        }

        public event RoutedEventHandler ValuePreviewChanged
        {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }

        static KnobTextSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KnobTextSlider), new FrameworkPropertyMetadata(typeof(KnobTextSlider)));
            // ValuePreview follows every change of Value.
            ValueProperty.OverrideMetadata(typeof(KnobTextSlider), new FrameworkPropertyMetadata((d, e) =>
            {
                ((KnobTextSlider)d).ValuePreview = (double)e.NewValue;
            }));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers come off the old part before the lookup, so reapplying the template never
            // doubles a handler on a part and never keeps an old part wired.
            if (_thumb != null)
            {
                _thumb.DragDelta -= kbThumb_DragDelta;
                _thumb.PreviewKeyUp -= OnThumbPreviewKeyUp;
                _thumb.PreviewMouseUp -= OnThumbPreviewMouseUp;
            }
            _thumb = GetTemplateChild(_c_nameDrugThumb) as Thumb;
            if (_thumb != null)
            {
                _thumb.DragDelta += kbThumb_DragDelta;
                _thumb.PreviewKeyUp += OnThumbPreviewKeyUp;
                _thumb.PreviewMouseUp += OnThumbPreviewMouseUp;
            }

            if (_valueTextbox != null)
            {
                _valueTextbox.KeyDown -= valueTextBox_KeyDown;
                _valueTextbox.LostFocus -= valueTextBox_LostFocus;
            }
            _valueTextbox = GetTemplateChild(_c_nameValueTextbox) as TextBox;
            if (_valueTextbox != null)
            {
                _valueTextbox.KeyDown += valueTextBox_KeyDown;
                _valueTextbox.LostFocus += valueTextBox_LostFocus;
            }
        }

        /// <summary>
        /// Up and right both increase the value by Sensitivity per pixel, snapped to Resolution.
        /// </summary>
        protected virtual void kbThumb_DragDelta(object sender, DragDeltaEventArgs args)
        {
            // The offset is added to Value, which stays fixed until release, so each step
            // recomputes the preview from the same base. Example: Sensitivity 0.01, 30 px up
            // (VerticalChange -30) and 10 px right give 0.4; with Resolution 0.25 this becomes
            // Math.Round(1.6) * 0.25 = 0.5.
            double offset = (-args.VerticalChange + args.HorizontalChange) * Sensitivity;
            if (Resolution != 0)
            {
                offset = Math.Round(offset / Resolution) * Resolution;
            }
            // Clamped to [Minimum, Maximum] before the event is raised, so handlers always read a
            // value in range.
            ValuePreview = Math.Max(Minimum, Math.Min(Maximum, Value + offset));
            RaiseEvent(new RoutedEventArgs(ValuePreviewChangedUserEvent));
        }

        /// <summary>
        /// Typed text within the range becomes Value; other text shows Value again.
        /// </summary>
        protected virtual void valueTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            // TryParse uses the current culture; with Maximum 100, typing 150 gives Value 100.
            if (double.TryParse(_valueTextbox.Text, out double value))
            {
                Value = Math.Max(Minimum, Math.Min(Maximum, value));
            }
            // Runs after both success and failure, so the box always ends up showing Value as
            // ToString formats it.
            _valueTextbox.Text = Value.ToString();
        }

        /// <summary>
        /// Enter and Escape move the focus on, which commits through LostFocus.
        /// </summary>
        protected virtual void valueTextBox_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Return || args.Key == Key.Escape)
            {
                (sender as TextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void OnThumbPreviewKeyUp(object sender, KeyEventArgs args)
        {
            CommitValuePreview();
        }

        private void OnThumbPreviewMouseUp(object sender, MouseButtonEventArgs args)
        {
            CommitValuePreview();
        }

        /// <summary>
        /// Both mouse and key releases land here; a release without a drag leaves ValuePreview
        /// equal to Value, so Value is not set.
        /// </summary>
        private void CommitValuePreview()
        {
            if (Value != ValuePreview)
            {
                Value = ValuePreview;
            }
        }
    }
}
