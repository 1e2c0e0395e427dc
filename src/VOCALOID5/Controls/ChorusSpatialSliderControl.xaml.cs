/*
 * Wraps a slider (PART_Slider) and a text box (xTextBox) as one value editor that raises two
 * bubbling routed events: ValuePreviewChanged on every slider movement, and ValueChanged once per
 * finished interaction. A mouse or key press on the slider records its value in tempSliderValue.
 * The matching release, Enter or Escape in the text box, the text box losing focus, or a left-Ctrl
 * click then calls JudgeValueChange. That method raises ValueChanged only when the slider's value
 * differs from the recorded one, and then records the new value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Ralleria.VOCALOID.VOCALOID5.Controls {
    /// <summary>
    /// ChorusSpatialSliderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ChorusSpatialSliderControl : UserControl {


        /// <summary>
        /// Shares RangeBase's Maximum definition, so its default comes from RangeBase's metadata;
        /// the CLR getter is private, so outside code can only write it.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            RangeBase.MaximumProperty.AddOwner(typeof(ChorusSpatialSliderControl));

        public double Maximum {
            private get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// As with Maximum, the definition is shared with RangeBase and only the setter is public.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            RangeBase.MinimumProperty.AddOwner(typeof(ChorusSpatialSliderControl));
        public double Minimum {
            private get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ChorusSpatialSliderControl));
        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Value written into Value by a left-Ctrl click; it defaults to 0.0.
        /// </summary>
        public static readonly DependencyProperty CtlDefValueProperty =
            DependencyProperty.Register("CtlDefValue", typeof(double), typeof(ChorusSpatialSliderControl), new PropertyMetadata(0.0));
        public double CtlDefValue {
            get { return (double)GetValue(CtlDefValueProperty); }
            set { SetValue(CtlDefValueProperty, value); }
        }

        public static readonly RoutedEvent ValueChangedUserEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChorusSpatialSliderControl));
        public event RoutedEventHandler ValueChanged {
            add { AddHandler(ValueChangedUserEvent, value); }
            remove { RemoveHandler(ValueChangedUserEvent, value); }
        }

        public static readonly RoutedEvent ValuePreviewChangedUserEvent =
            EventManager.RegisterRoutedEvent("ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChorusSpatialSliderControl));
        public event RoutedEventHandler ValuePreviewChanged {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }



        /// <summary>
        /// Slider value captured when a mouse or key press starts, or when the last ValueChanged
        /// was raised; JudgeValueChange compares against it.
        /// </summary>
        double tempSliderValue = 0;

        public ChorusSpatialSliderControl() {
            InitializeComponent();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            // CtrlKeyを押しながらクリックするとデフォルト値をセットする。
            if(Keyboard.IsKeyDown(Key.LeftCtrl)) {
                // Marking the event handled stops the tunneling press here, before the child
                // controls' handlers for it run.
                e.Handled = true;
                this.Value = this.CtlDefValue;
                // The comparison reads PART_Slider.Value, so ValueChanged is raised only if
                // setting Value has actually moved the slider.
                this.JudgeValueChange();
            }
        }


        /// <summary>
        /// プレヴューイベント(変化中)
        /// </summary>
        private void PART_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Raised on every change, including each step of a drag or key repeat, with no
            // comparison against tempSliderValue.
            RoutedEventArgs eventArgs = new RoutedEventArgs(ValuePreviewChangedUserEvent);
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// キー長押し開始
        /// </summary>
        private void PART_Slider_ThumbPreviewKeyDown(object sender, RoutedEventArgs e) {
            tempSliderValue = PART_Slider.Value;
        }

        /// <summary>
        /// キー長押し終了
        /// </summary>
        private void PART_Slider_ThumbPreviewKeyUp(object sender, RoutedEventArgs e) {
            this.JudgeValueChange();
        }

        /// <summary>
        /// マウス長押し開始
        /// </summary>
        private void PART_Slider_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            tempSliderValue = PART_Slider.Value;
        }

        /// <summary>
        /// マウス長押し終了
        /// </summary>
        private void PART_Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            this.JudgeValueChange();
        }



        /// <summary>
        /// キー入力時に ENTER ESC なら 次フォーカスへ
        /// </summary>
        private void xTextBox_KeyDown(object sender, KeyEventArgs args) {
            var tb = sender as TextBox;
            if(tb != null) {
                if(args.Key == Key.Return || args.Key == Key.Escape) {
                    //エンターやエスケープキーが押されたら次にフォーカスを持っていく
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    // If moving focus has already run xTextBox_LostFocus, that call committed the
                    // text and updated tempSliderValue, so this call finds equal values and raises
                    // nothing a second time.
                    this.JudgeValueChange();
                }
            }
        }


        /// <summary>
        /// フォーカスが外れたら選択項目を変更
        /// </summary>
        private void xTextBox_LostFocus(object sender, RoutedEventArgs e) {
            string backup = xTextBox.Text;
            if(string.IsNullOrEmpty(backup) || string.IsNullOrWhiteSpace(backup)) {
                // Blank or whitespace-only text restores the display from Value and raises no
                // event.
                xTextBox.Text = this.Value.ToString();
                return;
            }

            double LocalVal = 0;
            // TryParse uses the current culture, and rejected text is replaced with Value
            // formatted by ToString in that same culture.
            if(double.TryParse(backup, out LocalVal) == false) {
                xTextBox.Text = this.Value.ToString();
                return;
            }

            // Setting Value here is followed by the comparison so ValueChanged fires when the
            // value differs.
            this.Value = LocalVal;
            this.JudgeValueChange();
        }


        /// <summary>
        /// 値の比較
        /// </summary>
        private void JudgeValueChange() {
            // Exact comparison: any difference, however small, raises the event, while equal
            // values leave tempSliderValue untouched.
            if(tempSliderValue != PART_Slider.Value) {
                tempSliderValue = PART_Slider.Value;
                RoutedEventArgs eventArgs = new RoutedEventArgs(ValueChangedUserEvent);
                RaiseEvent(eventArgs);
            }
        }

    }
}
