/*
 * A knob-and-text slider for attack and release effect values that overrides the KnobTextSlider
 * drag, Enter/Tab and Escape handling. Dragging writes only ValuePreview and raises
 * ValuePreviewChangedUserEvent, while text entry commits clamped numbers to Value.
 * InitializeValueTextBox must run once _valueTextbox exists. It binds the box's text two-way to
 * ValuePreview through the hyphon converter, whose IsHyphon flag the IsHyphon property keeps in
 * step. SetHyphon writes the dash that the commit paths skip over.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    #region AttackReleaseEffectKnobTextSlider
    [TemplatePart(Name = _c_nameNeedleOnImage, Type = typeof(KnobTextLEDImage))]
    public class AttackReleaseEffectKnobTextSlider : KnobTextSlider
    {
        /// <summary>
        /// Created by InitializeValueTextBox; until then IsHyphon changes reach only the field and
        /// the needle image.
        /// </summary>
        private AttackReleaseEffectHyphonConverter _hyphonConverter;
        private bool _isHyphon;
        /// <summary>
        /// Set by Escape in valueTextBox_KeyDown just before focus moves, so the LostFocus handler
        /// that follows reverts instead of committing; LostFocus clears it on every call.
        /// </summary>
        private bool _isEsc;
        private const string _c_nameNeedleOnImage = "xNeedleOnImage";
        private KnobTextLEDImage _needleOnImage;

        /// <summary>
        /// Setting true hides the needle image and false shows it, but only once the template part
        /// has been found.
        /// </summary>
        public bool IsHyphon
        {
            get
            {
                return _isHyphon;
            }
            set
            {
                _isHyphon = value;
                if (_hyphonConverter != null)
                {
                    _hyphonConverter.IsHyphon = _isHyphon;
                }
                if (null != _needleOnImage)
                {
                    _needleOnImage.Visibility = _isHyphon ? Visibility.Hidden : Visibility.Visible;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            string noTemplateMsg = "Templateにコントロールが定義されていない";
            // Fetched after the base template is applied; while it is null the IsHyphon setter
            // leaves the image alone.
            _needleOnImage = Convenient.CastWithNullCheck<KnobTextLEDImage>(GetTemplateChild(_c_nameNeedleOnImage), noTemplateMsg);
        }

        protected override void kbThumb_DragDelta(object sender, DragDeltaEventArgs args)
        {
            // Any drag leaves the hyphon state, which also shows the needle image again.
            if (IsHyphon)
            {
                IsHyphon = false;
            }
            // Up and right both increase the value: dragging 10 px up gives a VerticalChange of
            // -10 and a length of +10.
            double dragPxLength = (-args.VerticalChange + args.HorizontalChange);
            if (Resolution == 0)
            {
                ValuePreview = Value + (dragPxLength * Sensitivity);
            }
            else
            {
                // Snaps the step to a multiple of Resolution, then cuts the result to one decimal
                // place, using Floor above zero and Ceiling otherwise. Example: Value 1.0, a 3 px
                // drag, Sensitivity 0.1 and Resolution 0.1 give a step of 0.3 and a newValue of
                // 1.35; 13.5 floors to 13, so the preview is 1.3.
                double div = Math.Round((dragPxLength * Sensitivity) / Resolution) * Resolution;
                double newValue = Value + div + 0.05;
                double pow = Math.Pow(10, 1);
                ValuePreview = (0 < newValue) ? Math.Floor(newValue * pow) / pow : Math.Ceiling(newValue * pow) / pow;
            }
            // Clamped before the event is raised, so listeners only see previews within
            // Minimum..Maximum.
            if (ValuePreview < Minimum)
            {
                ValuePreview = Minimum;
            }
            else if (Maximum < ValuePreview)
            {
                ValuePreview = Maximum;
            }

            // Sliderの値が変わったことを通知
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ValuePreviewChangedUserEvent);
            RaiseEvent(newEventArgs);
        }

        protected override void valueTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            TextBox tb = sender as TextBox;
            if (null != tb)
            {
                if (_isEsc)
                {
                    // On the Escape path the box is refilled from the committed Value, and the
                    // preview is put back to it.
                    _valueTextbox.Text = Value.ToString();
                    if (ValuePreview != Value)
                    {
                        ValuePreview = Value;
                    }
                }
                else
                {
                    double dValue;
                    // Clamped the same way as the drag path, and the clamped number is written
                    // back so the box shows what was stored. A lone dash leaves Value untouched.
                    if (double.TryParse(_valueTextbox.Text, out dValue))
                    {
                        if (dValue < Minimum)
                        {
                            dValue = Minimum;
                        }
                        else if (Maximum < dValue)
                        {
                            dValue = Maximum;
                        }
                        _valueTextbox.Text = dValue.ToString();
                        this.Value = dValue;
                    }
                    else if (_valueTextbox.Text != "-")
                    {
                        // Text that does not parse, other than the dash, sets Value to 0.
                        this.Value = 0;
                    }
                    // Committing also moves focus on to the next element.
                    tb.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                }
            }
            _isEsc = false;
        }

        protected override void valueTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            TextBox tb = sender as TextBox;
            if (null != tb)
            {
                if (args.Key == System.Windows.Input.Key.Return
                     || args.Key == System.Windows.Input.Key.Tab)
                {
                    double dValue;
                    if (double.TryParse(_valueTextbox.Text, out dValue))
                    {
                        if (dValue < Minimum)
                        {
                            dValue = Minimum;
                        }
                        else if (Maximum < dValue)
                        {
                            dValue = Maximum;
                        }
                        _valueTextbox.Text = dValue.ToString();
                        this.Value = dValue;
                    }
                    else if (_valueTextbox.Text != "-")
                    {
                        this.Value = 0;
                    }
                    // When focus leaves the box, LostFocus parses the already clamped text again
                    // and sets the same Value.
                    tb.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                }
                else if (args.Key == System.Windows.Input.Key.Escape)
                {
                    _isEsc = true;
                    // The flag must be set before the focus move, because leaving the box runs
                    // valueTextBox_LostFocus, which reads it.
                    tb.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Returns false while the template has not supplied _valueTextbox. isAttack is handed to
        /// the converter as its ConverterParameter.
        /// </summary>
        public bool InitializeValueTextBox(bool isAttack)
        {
            if (null != _valueTextbox)
            {
                _hyphonConverter = new AttackReleaseEffectHyphonConverter();
                if (null == _hyphonConverter)
                {
                    return false;
                }

                // ロジック側と値を同期する
                Binding b = new Binding();
                b.Path = new PropertyPath(nameof(ValuePreview));
                // Finds the nearest ancestor of this control's runtime type at AncestorLevel 1;
                // for a text box inside this control's template, that ancestor is this control.
                b.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, this.GetType(), 1);
                b.Mode = BindingMode.TwoWay;
                b.Converter = _hyphonConverter;
                b.ConverterParameter = isAttack;
                _valueTextbox.SetBinding(TextBox.TextProperty, b);
                return true;
            }
            return false;
        }

        public void SetHyphon()
        {
            if (null != _valueTextbox)
            {
                // The dash is the one text that the Enter, Tab and LostFocus commit paths leave
                // uncommitted, so Value keeps its number while the dash is shown.
                _valueTextbox.Text = "-";
            }
        }
    }
    #endregion
}
