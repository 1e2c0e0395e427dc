/*
 * Shared input handling for expression sliders with a slider part and a text box part. It raises
 * ValuePreviewChanged while the slider is dragged and ValueChanged once an edit is committed.
 * Mouse-down and key-down on the slider snapshot Value into _tempSliderValue. Mouse-up, key-up,
 * Ctrl+click and text box commits call JudgeValueChange, which raises ValueChanged only when Value
 * differs from that snapshot and then updates the snapshot.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
    /// <summary>
    ///     エクスプレッション表現スライダー（共通部分）
    /// </summary>
    public abstract class ExpressionSliderBase : UserControl
    {
        public static readonly RoutedEvent ValueChangedUserEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExpressionSliderBase));
        public static readonly RoutedEvent ValuePreviewChangedUserEvent = EventManager.RegisterRoutedEvent(
            "ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExpressionSliderBase));

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedUserEvent, value); }
            remove { RemoveHandler(ValueChangedUserEvent, value); }
        }
        public event RoutedEventHandler ValuePreviewChanged
        {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }

        public double Maximum
        {
            private get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public double Minimum
        {
            private get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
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
        public object VoiceColorLabelT { set { SetValue(VoiceColorLabelTProperty, value); } }
        public object VoiceColorLabelB { set { SetValue(VoiceColorLabelBProperty, value); } }

        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(ExpressionSliderBase));
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(ExpressionSliderBase));
        /// <summary>
        /// Registered here with no metadata, so Value defaults to 0 and no callback limits it to
        /// Minimum and Maximum.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ExpressionSliderBase));
        public static readonly DependencyProperty CtlDefValueProperty =
            DependencyProperty.Register("CtlDefValue", typeof(double), typeof(ExpressionSliderBase), new PropertyMetadata(0.0));
        public static readonly DependencyProperty VoiceColorLabelTProperty =
            DependencyProperty.Register("VoiceColorLabelT", typeof(object), typeof(ExpressionSliderBase));
        public static readonly DependencyProperty VoiceColorLabelBProperty =
            DependencyProperty.Register("VoiceColorLabelB", typeof(object), typeof(ExpressionSliderBase));

        /// <summary>
        ///     Ctrl+左クリックで初期値へ
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only the left Ctrl key is checked. Marking the event handled keeps the slider from
            // also reacting to the click, and JudgeValueChange reports the jump to CtlDefValue if
            // it differs from the last snapshot.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                e.Handled = true;
                Value = CtlDefValue;
                JudgeValueChange();
            }
        }

        /// <summary>
        ///     スライダー部分：値が変更された
        /// </summary>
        protected void PART_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // While the mouse is down on the slider, each change is a preview. Any other change,
            // such as one made with no button held, is reported as ValueChanged at once.
            if (_isKnobMouseDown)
            {
                //マウスダウンかつ値変化（ドラッグ操作）
                RoutedEventArgs args2 = new RoutedEventArgs(ValuePreviewChangedUserEvent);
                RaiseEvent(args2);
            }
            else
            {
                //それ以外
                RoutedEventArgs args2 = new RoutedEventArgs(ValueChangedUserEvent);
                RaiseEvent(args2);
            }
        }

        /// <summary>
        ///     スライダー部分：Keyが押下された
        /// </summary>
        protected void PART_Slider_ThumbPreviewKeyDown(object sender, RoutedEventArgs args)
        {
            // Snapshot taken before a key moves the thumb, so key-up can tell whether the value
            // changed.
            _tempSliderValue = Value;
        }

        /// <summary>
        ///     スライダー部分：Key開放
        /// </summary>
        protected void PART_Slider_ThumbPreviewKeyUp(object sender, RoutedEventArgs args)
        {
            JudgeValueChange();
        }

        /// <summary>
        ///     スライダー部分：マウスがクリック
        /// </summary>
        protected void PART_Slider_PreviewMouseDown(object sender, MouseButtonEventArgs args)
        {
            _tempSliderValue = Value;
            _isKnobMouseDown = true;
        }

        /// <summary>
        ///     スライダー部分：マウスが開放
        /// </summary>
        protected void PART_Slider_PreviewMouseUp(object sender, MouseButtonEventArgs args)
        {
            // The flag is cleared only after reporting, so changes during the drag stay previews
            // and the result arrives as one ValueChanged. For example, dragging from 10 through 20
            // to 30 raises previews, then one ValueChanged with Value 30.
            JudgeValueChange();
            _isKnobMouseDown = false;
        }

        /// <summary>
        ///     テキストボックス部分：キー押下
        /// </summary>
        protected void xTextBox_KeyDown(object sender, KeyEventArgs args)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Enter or Tab commits: the text is parsed into Value and reported, then focus
                // moves on, which runs xTextBox_LostFocus. That handler parses and judges again,
                // but the snapshot already matches, so no second event fires.
                if (args.Key == Key.Enter || args.Key == Key.Tab)
                {
                    SetValue(tb);
                    JudgeValueChange();
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (args.Key == Key.Escape)
                {
                    // Escape only sets the flag. The focus move then triggers xTextBox_LostFocus,
                    // which discards the typed text.
                    _isEsc = true;
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        ///     テキストボックス部分：フォーカスが失われた
        /// </summary>
        protected void xTextBox_LostFocus(object sender, RoutedEventArgs args)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (_isEsc)
                {
                    // Restores the text from Value and aligns the snapshot without raising an
                    // event.
                    tb.Text = Value.ToString();
                    if (_tempSliderValue != Value)
                    {
                        _tempSliderValue = Value;
                    }
                }
                else
                {
                    SetValue(tb);
                    JudgeValueChange();
                }
            }
            // Reset on every focus loss, so the next focus loss commits again.
            _isEsc = false;
        }

        /// <summary>
        ///     値が変更された場合のみイベントを発生
        /// </summary>
        private void JudgeValueChange()
        {
            if (_tempSliderValue != Value)
            {
                _tempSliderValue = Value;
                RoutedEventArgs args = new RoutedEventArgs(ValueChangedUserEvent);
                RaiseEvent(args);
            }
        }

        /// <summary>
        ///     入力された値をチェック
        /// </summary>
        private void SetValue(TextBox tb)
        {
            if (tb == null) { return; }
            int num;
            // int.TryParse with the current culture accepts whole numbers only: "12" sets 12,
            // while "1.5" or "abc" sets 0 and rewrites the text to "0".
            if (int.TryParse(tb.Text, out num))
            {
                Value = num;
            }
            else
            {
                Value = 0;
                tb.Text = Value.ToString();
            }
        }

        /// <summary>
        /// The Value last reported through ValueChanged or recorded at the start of a slider
        /// interaction.
        /// </summary>
        private double _tempSliderValue;
        private bool _isEsc;
        /// <summary>
        /// True between mouse-down and mouse-up on the slider. It decides whether
        /// PART_Slider_ValueChanged raises the preview event or the final one.
        /// </summary>
        private bool _isKnobMouseDown;
    }
}
