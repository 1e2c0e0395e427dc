/*
 * Turns a Slider into a drag knob whose template thumb edits a separate ValuePreview, which is
 * copied into Value only when the mouse or a key is released on the thumb. Each drag step builds
 * the preview from the committed Value plus the drag distance, snaps it to Resolution, clamps it
 * to Minimum and Maximum, and raises ValuePreviewChanged. Any change to Value is copied back into
 * ValuePreview, so the two agree outside a drag. The template text box shows ValuePreview through
 * ValueTextboxConverter, and text-box features only work after OnApplyTemplate has found both
 * template parts. Ctrl+left-click resets and commits CtlDefValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// OnApplyTemplate looks up both parts by these names and passes each result to the cast helper
    /// along with an error message.
    /// </summary>
    [TemplatePart(Name = _c_nameDrugRLEDThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = _c_nameValueTextbox, Type = typeof(TextBox))]
    public class AEKnobTextSlider : Slider
    {
        private const string _c_nameDrugRLEDThumb = "PART_DrugRLEDThumb";
        private const string _c_nameValueTextbox = "PART_ValueTextbox";

        /// <summary>
        /// These three are null until OnApplyTemplate runs; ForceText and the converter setter
        /// check for null before using them.
        /// </summary>
        private Thumb _thumbDrugRThumb = null;
        private TextBox _valueTextbox = null;
        private IValueConverter _valueTextboxConverter = null;

        /// <summary>
        /// Value while a drag is in progress; it moves on every drag step and is committed to Value
        /// by JudgeValueChange.
        /// </summary>
        public static readonly DependencyProperty ValuePreviewProperty = DependencyProperty.Register(
            "ValuePreview", typeof(double), typeof(AEKnobTextSlider));

        public static readonly DependencyProperty SensitivityProperty = DependencyProperty.Register(
            "Sensitivity", typeof(double), typeof(AEKnobTextSlider));

        /// <summary>
        /// Step size for a drag. Zero means the raw drag amount is added without rounding.
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty = DependencyProperty.Register(
            "Resolution", typeof(double), typeof(AEKnobTextSlider));

        public static readonly DependencyProperty NeedleColorProperty = DependencyProperty.Register(
            "NeedleColor", typeof(Color), typeof(AEKnobTextSlider));

        /// <summary>
        /// Value used by Ctrl+left-click; defaults to 0.0.
        /// </summary>
        public static readonly DependencyProperty CtlDefValueProperty = DependencyProperty.Register(
            "CtlDefValue", typeof(double), typeof(AEKnobTextSlider), new PropertyMetadata(0.0d));

        /// <summary>
        /// Bubbling event raised after every drag step, once the preview has been clamped.
        /// </summary>
        public static readonly RoutedEvent ValuePreviewChangedUserEvent = EventManager.RegisterRoutedEvent(
            "ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AEKnobTextSlider));

        public double ValuePreview
        {
            get { return (double)GetValue(ValuePreviewProperty); }
            set { SetValue(ValuePreviewProperty, value); }
        }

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

        public Color NeedleColor
        {
            get { return (Color)GetValue(NeedleColorProperty); }
            set { SetValue(NeedleColorProperty, value); }
        }

        public double CtlDefValue
        {
            get { return (double)GetValue(CtlDefValueProperty); }
            set { SetValue(CtlDefValueProperty, value); }
        }

        /// <summary>
        /// The setter stores the converter, and if the template is already applied it rebinds the
        /// text box right away; before that, OnApplyTemplate builds the same binding.
        /// </summary>
        public IValueConverter ValueTextboxConverter
        {
            get { return _valueTextboxConverter; }
            set
            {
                _valueTextboxConverter = value;
                if (_valueTextbox == null)
                {
                    return;
                }

                // Removes every binding on the text box, not only Text, so a null converter leaves
                // Text unbound and showing its last value.
                BindingOperations.ClearAllBindings(_valueTextbox);
                if (_valueTextboxConverter == null)
                {
                    return;
                }

                var bindingValue = new Binding("ValuePreview");
                // The binding resolves against the nearest ancestor of type AEKnobTextSlider,
                // which is this control when the text box sits in its template.
                bindingValue.RelativeSource = new RelativeSource();
                bindingValue.RelativeSource.AncestorType = typeof(AEKnobTextSlider);
                bindingValue.Converter = _valueTextboxConverter;
                BindingOperations.SetBinding(_valueTextbox, TextBox.TextProperty, bindingValue);
            }
        }

        /// <summary>
        /// Reads or writes the template text box's Text directly; the getter returns null and the
        /// setter does nothing before the template is applied.
        /// </summary>
        public string ForceText
        {
            get
            {
                if (_valueTextbox == null)
                {
                    return null;
                }
                return _valueTextbox.Text;
            }
            set
            {
                if (_valueTextbox == null)
                {
                    return;
                }
                _valueTextbox.Text = value;
            }
        }

        public event RoutedEventHandler ValuePreviewChanged
        {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }

        /// <summary>
        /// Plain CLR event; it is invoked with the text box as sender.
        /// </summary>
        public event RoutedEventHandler ValueTextBoxLostFocus;

        /// <summary>
        /// The default style key makes the theme style for this type apply. The Value metadata
        /// override routes every Value change of this type into ValuePropertyChanged, which keeps
        /// ValuePreview in step.
        /// </summary>
        static AEKnobTextSlider()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AEKnobTextSlider),
                new FrameworkPropertyMetadata(typeof(AEKnobTextSlider)));

            RangeBase.ValueProperty.OverrideMetadata(
                typeof(AEKnobTextSlider),
                new FrameworkPropertyMetadata((d, e) =>
                {
                    var c = d as AEKnobTextSlider;
                    c.ValuePropertyChanged(e);
                }));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var templateErrorMessage = "Templateにコントロールが定義されていない";

            // Handlers are removed from the previous thumb so that applying a new template does
            // not leave this control listening to an old part.
            if (_thumbDrugRThumb != null)
            {
                _thumbDrugRThumb.DragDelta -= kbThumb_DragDelta;
            }
            if (_thumbDrugRThumb != null)
            {
                _thumbDrugRThumb.PreviewKeyUp -= kbThumbPreviewKeyUp;
            }
            if (_thumbDrugRThumb != null)
            {
                _thumbDrugRThumb.PreviewMouseUp -= kbPreviewMouseUp;
            }

            _thumbDrugRThumb = Convenient.CastWithNullCheck<Thumb>(GetTemplateChild(_c_nameDrugRLEDThumb), templateErrorMessage);
            _thumbDrugRThumb.DragDelta += kbThumb_DragDelta;
            _thumbDrugRThumb.PreviewKeyUp += kbThumbPreviewKeyUp;
            _thumbDrugRThumb.PreviewMouseUp += kbPreviewMouseUp;

            if (_valueTextbox != null)
            {
                _valueTextbox.KeyDown -= OnValueTextBoxKeyDown;
            }
            if (_valueTextbox != null)
            {
                _valueTextbox.LostFocus -= OnValueTextBoxLostFocus;
            }
            // Drops the old text box's bindings before it is replaced.
            if (_valueTextbox != null)
            {
                BindingOperations.ClearAllBindings(_valueTextbox);
            }

            _valueTextbox = Convenient.CastWithNullCheck<TextBox>(GetTemplateChild(_c_nameValueTextbox), templateErrorMessage);
            _valueTextbox.KeyDown += OnValueTextBoxKeyDown;
            _valueTextbox.LostFocus += OnValueTextBoxLostFocus;
            _valueTextbox.MouseDoubleClick += OnValueTextBoxMouseDoubleClick;

            // Covers a converter that was set before the template existed, when the setter stored
            // it but had no text box to bind.
            if (_valueTextboxConverter != null)
            {
                var bindingValue = new Binding("ValuePreview");
                bindingValue.RelativeSource = new RelativeSource();
                bindingValue.RelativeSource.AncestorType = typeof(AEKnobTextSlider);
                bindingValue.Converter = _valueTextboxConverter;
                BindingOperations.SetBinding(_valueTextbox, TextBox.TextProperty, bindingValue);
            }
        }

        /// <summary>
        /// Only Left Ctrl counts. The event is marked handled, and the preview is set to
        /// CtlDefValue and committed at once, so Value changes on the press itself.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                e.Handled = true;
                ValuePreview = CtlDefValue;
                JudgeValueChange();
            }
        }

        /// <summary>
        /// The drag amount is (-VerticalChange + HorizontalChange) * 0.01. Upward and rightward
        /// moves raise the value because screen Y grows downward. Because Value stays fixed during
        /// a drag, the amount is always added to the committed Value, not to the last preview. For
        /// example, moving 30 px up and 10 px right gives 0.4. With Resolution 0.25, 0.4 / 0.25 =
        /// 1.6 rounds to 2, so Value + 0.5 becomes the preview.
        /// </summary>
        protected void kbThumb_DragDelta(object sender, DragDeltaEventArgs args)
        {
            var k = 0.01;

            if (Resolution == 0)
            {
                ValuePreview = Value + (((-args.VerticalChange) + args.HorizontalChange) * k);
            }
            else
            {
                var pvalue = (((-args.VerticalChange) + args.HorizontalChange) * k);
                // Math.Round rounds halves to even, so a drag of exactly 1.5 steps snaps to 2
                // steps and one of 2.5 steps also snaps to 2.
                var kr = (double)(Math.Round(pvalue / (double)Resolution) * (double)Resolution);
                ValuePreview = Value + kr;
            }
            // ValuePreview has no coercion of its own, so it is clamped here to stay within the
            // slider range.
            if (ValuePreview < Minimum)
            {
                ValuePreview = Minimum;
            }
            else if (ValuePreview > Maximum)
            {
                ValuePreview = Maximum;
            }

            var evArgs = new RoutedEventArgs(ValuePreviewChangedUserEvent);
            this.RaiseEvent(evArgs);
        }

        /// <summary>
        /// Releasing a key or the mouse on the thumb ends an edit and commits the preview.
        /// </summary>
        private void kbThumbPreviewKeyUp(object sender, RoutedEventArgs args)
        {
            JudgeValueChange();
        }

        private void kbPreviewMouseUp(object sender, MouseButtonEventArgs args)
        {
            JudgeValueChange();
        }

        /// <summary>
        /// Enter or Escape moves focus to the next element, which raises LostFocus on the text box.
        /// </summary>
        private void OnValueTextBoxKeyDown(object sender, KeyEventArgs args)
        {
            if (sender is TextBox textBox)
            {
                if (args.Key == Key.Enter || args.Key == Key.Escape)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs args)
        {
            ValueTextBoxLostFocus?.Invoke(sender, args);
        }

        private void OnValueTextBoxMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            if (sender is TextBox textBox) { 
                // The SelectAll is queued on the dispatcher, so it runs after the current
                // double-click event has finished.
                this.Dispatcher.InvokeAsync(() =>
                {
                    System.Threading.Tasks.Task.Delay(0);
                    textBox.SelectAll();
                });
            }
        }

        /// <summary>
        /// Runs for every Value change, including the commit in JudgeValueChange, so the preview
        /// always ends equal to the new Value.
        /// </summary>
        private void ValuePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var v = (double)args.NewValue;
            ValuePreview = v;
        }

        /// <summary>
        /// Value is written only when it differs, so releasing without dragging leaves Value
        /// untouched.
        /// </summary>
        private void JudgeValueChange()
        {
            if (Value != ValuePreview)
            {
                Value = ValuePreview;
            }
        }

        /// <summary>
        /// Lets a LostFocus listener check whether a text box is this control's own. Returns false
        /// for null and before the template is applied.
        /// </summary>
        public bool LostFocusTextBoxEquals(TextBox textBox)
        {
            if (textBox == null)
            {
                return false;
            }
            return textBox.Equals(_valueTextbox);
        }
    }
}
