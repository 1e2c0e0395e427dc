/*
 * Code-behind for the music editor area, which drives its view model _vm from the keyboard and
 * keeps several scroll viewers in step. H and G zoom the view, Ctrl turns quantize off while held,
 * Shift selects a temporary pencil tool, and Alt selects a temporary emotion tool. Alt is not read
 * from key events: a 30 ms thread-pool timer polls GetAsyncKeyState, and the PressedLAlt and
 * PressedRAlt setters pass each press or release to the UI dispatcher. A Ctrl press stores the
 * quantize setting in _vm.PrevQuantizeType, and a Ctrl key-up, a System key-up or a focus loss
 * restores or clears it. The file also limits the height of the parameter area, sends the visible
 * rectangles to the canvases, and mirrors the breath effect bypass on a toggle button.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VOCALOID5.Controls;
using Ralleria.VOCALOID.VOCALOID5.StyleDiv;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// MusicalEditorDivision.xaml の相互作用ロジック
    /// </summary>
    public partial class MusicalEditorDivision : UserControl
    {
        /// <summary>
        /// コントロールパラメーターコントロールの最小高さ
        /// </summary>
        private const double _parameterControlMinHeight = 47;
        /// <summary>
        /// コントロールパラメーターコントロールのリサイズマージン
        /// </summary>
        private const double _parameterControlResizeMargin = 7;

        /// <summary>
        /// Created in the constructor and never replaced. Holding the reference keeps the timer
        /// alive, because a System.Threading.Timer with no references can be garbage collected and
        /// stop firing.
        /// </summary>
        private Timer _timerAltKey;
        /// <summary>
        /// The Alt states from the previous poll. The property setters compare each new poll
        /// against these values to find the moment a key goes down or up.
        /// </summary>
        private bool _pressedLAlt = false;
        private bool _pressedRAlt = false;

        /// <summary>
        /// The high bit of GetAsyncKeyState is set while the key is down, so a negative short means
        /// pressed.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// 左 Alt キーが押下中かどうか
        /// </summary>
        private bool PressedLAlt
        {
            get { return _pressedLAlt; }
            set
            {
                // Only a change of state calls a handler. For example, polls of false, true, true,
                // false give one OnPreviewKeyDownAlt and one OnPreviewKeyUpAlt call, and the
                // repeated true only stores the value again.
                if (_pressedLAlt == false && value == true)
                {
                    // The setter runs on the timer's thread-pool thread. Dispatcher.Invoke runs
                    // the handler on the UI dispatcher thread and blocks the timer thread until
                    // the handler returns, so the field below is updated only after the view model
                    // has reacted.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnPreviewKeyDownAlt(Key.LeftAlt);
                    });
                }
                else if (_pressedLAlt == true && value == false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnPreviewKeyUpAlt(Key.LeftAlt);
                    });
                }

                // Stored after the handler returns, so the next tick compares against this value.
                // A handler that throws leaves the old value in place.
                _pressedLAlt = value;
            }
        }
        /// <summary>
        /// 右 Alt キーが押下中かどうか
        /// </summary>
        private bool PressedRAlt
        {
            get { return _pressedRAlt; }
            set
            {
                if (_pressedRAlt == false && value == true)
                {
                    // Works the same way as the left Alt setter, but for the right Alt key.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnPreviewKeyDownAlt(Key.RightAlt);
                    });
                }
                else if (_pressedRAlt == true && value == false)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        OnPreviewKeyUpAlt(Key.RightAlt);
                    });
                }

                _pressedRAlt = value;
            }
        }

        /// <summary>
        /// 指定のキーが押されているか
        /// </summary>
        /// <param name="keyCode">キー</param>
        /// <returns>true: 押されている; それ以外 : 押されていない</returns>
        private static bool IsKeyPress(System.Windows.Forms.Keys keyCode)
        {
            // Casting the Keys value to int gives the Win32 virtual-key code. The state is read at
            // the moment of the call and does not depend on which WPF element receives keyboard
            // events.
            return GetAsyncKeyState((int)keyCode) < 0;
        }

        /// <summary>
        /// タイマーのプロシージャ
        /// </summary>
        /// <param name="sender">タイマーの状態オブジェクト</param>
        private void TimerProcedureAltKey(object sender)
        {
            // LMenu and RMenu are the left and right Alt keys, and each is polled separately.
            // OnPreviewKeyUpAlt treats both keys alike, so if both are held, releasing either one
            // requests the release of the temporary emotion tool.
            this.PressedLAlt = IsKeyPress(System.Windows.Forms.Keys.LMenu);
            this.PressedRAlt = IsKeyPress(System.Windows.Forms.Keys.RMenu);
        }

        /// <summary>
        /// 音楽編集区画のコンストラクタ
        /// </summary>
        public MusicalEditorDivision()
        {
            InitializeComponent();

            // UpdateView acts only on the Sequence flag, where it attaches
            // OnBreathBypassDidChanged to the style view model.
            this._vm.UpdateViewEvent += UpdateView;

            // WPF throws an InvalidOperationException when ItemsSource is set while the Items
            // collection still holds entries, so the collection is cleared first.
            this.xQuantizeComboBox.Items.Clear();
            this.xQuantizeComboBox.ItemsSource = Enum.GetValues(typeof(QuantizeTypeEnum));
            // The index is set from the view model once the items are in place, as an empty list
            // would drop it; the cast assumes enum values start at 0 and are sequential.
            this.xQuantizeComboBox.SelectedIndex = (ushort)this._vm.Quantize;

            var TimerCallback = new TimerCallback(TimerProcedureAltKey);
            // A due time of 0 makes the first poll happen at once, and a period of 30 ms means an
            // Alt press or release is seen up to about 30 ms late. The state argument is null
            // because the callback does not use it.
            this._timerAltKey = new Timer(TimerCallback, null, 0, 30);
        }

        /// <summary>
        /// Alt キーが押下時のイベントハンドラ
        /// </summary>
        /// <param name="key">キー</param>
        private void OnPreviewKeyDownAlt(Key key)
        {
            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                // Paired with RequestReleaseTemporaryEmotionTool in OnPreviewKeyUpAlt. Both are
                // reached only through the polled Alt properties, never directly from WPF key
                // events.
                this._vm.EditorMode.RequestSetTemporaryEmotionTool();
            }
        }

        /// <summary>
        /// Alt キーが離されたときのイベントハンドラ
        /// </summary>
        /// <param name="key">キー</param>
        private void OnPreviewKeyUpAlt(Key key)
        {
            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                this._vm.EditorMode.RequestReleaseTemporaryEmotionTool();
            }
        }

        /// <summary>
        /// キー押下のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">ルーティングイベントの引数</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            // メインウィンドウが取得できない場合は何もしない
            var window = Application.Current?.MainWindow as MainWindow;
            // Both guards below return without setting Handled, so the key keeps routing. A
            // focused TextBox therefore receives H, G and the modifier keys as normal typing.
            if (_vm == null || window == null)
            {
                return;
            }

            // TextBox にフォーカスがある場合は何もしない
            if (FocusManager.GetFocusedElement(window) is TextBox)
            {
                return;
            }

            switch (args.Key)
            {
                // H: 時間軸方向にズームイン
                // Shiftを押しながらだったら高さ軸方向にズームイン
                case Key.H:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        // Shift+H raises the vertical zoom by VerticalZoomOffset and clamps it at
                        // the maximum. For example, with a value of 9, an offset of 2 and a
                        // maximum of 10, Math.Min(10, 11) gives 10.
                        _vm.SliderVerticalZoom = Math.Min(_vm.VerticalZoomMaximum, _vm.SliderVerticalZoom + _vm.VerticalZoomOffset);
                    }
                    else
                    {
                        // Plain H does the same on the horizontal slider, with its own offset and
                        // maximum.
                        _vm.SliderHorizontalZoom = Math.Min(_vm.HorizontalZoomMaximum, _vm.SliderHorizontalZoom + _vm.HorizontalZoomOffset);
                    }
                    // Marking the key handled in this preview event also stops the bubbling
                    // KeyDown, so other controls never see the H.
                    args.Handled = true;
                    break;

                // G: 時間軸方向にズームアウト
                // Shiftを押しながらだったら高さ軸方向にズームアウト
                case Key.G:
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        // Shift+G lowers the vertical zoom and clamps it at the minimum. For
                        // example, with a value of 1, an offset of 2 and a minimum of 0,
                        // Math.Max(0, -1) gives 0.
                        _vm.SliderVerticalZoom = Math.Max(_vm.VerticalZoomMinimum, _vm.SliderVerticalZoom - _vm.VerticalZoomOffset);
                    }
                    else
                    {
                        _vm.SliderHorizontalZoom = Math.Max(_vm.HorizontalZoomMinimum, _vm.SliderHorizontalZoom - _vm.HorizontalZoomOffset);
                    }
                    args.Handled = true;
                    break;

                // Ctrl キー: 押下中はクオンタイズOFF
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    // Holding Ctrl sends auto-repeated KeyDown events. This guard saves
                    // PrevQuantizeType only on the first one. Without it, the second repeat would
                    // save Off as the previous setting, and the Ctrl key-up would restore Off.
                    if (_vm.IsTemporaryQuantizeOff)
                    {
                        break;
                    }
                    _vm.IsTemporaryQuantizeOff = true;
                    // The current setting must be saved before it is overwritten with Off, because
                    // OnPreviewKeyUp restores exactly this value.
                    _vm.PrevQuantizeType = _vm.Quantize;
                    _vm.Quantize = QuantizeTypeEnum.Off;

                    args.Handled = true;
                    break;

                case Key.LeftShift:
                case Key.RightShift:
                    // There is no held-state check here, so every auto-repeat while Shift is down
                    // sends the request again.
                    _vm.EditorMode.RequestSetTemporaryPencilTool();

                    args.Handled = true;
                    break;
                case Key.LeftAlt:
                case Key.RightAlt:
                // With Alt involved, WPF reports the key as Key.System. These keys are only marked
                // handled here, because the timer poll drives the emotion tool.
                case Key.System:
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// キーが離されたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">ルーティングイベントの引数</param>
        private void OnPreviewKeyUp(object sender, KeyEventArgs args)
        {
            // メインウィンドウが取得できない場合は何もしない
            var window = Application.Current?.MainWindow as MainWindow;
            if (_vm == null || window == null)
            {
                return;
            }

            // TextBox にフォーカスがある場合は何もしない
            if (FocusManager.GetFocusedElement(window) is TextBox)
            {
                return;
            }

            switch (args.Key)
            {
                // Ctrl キーが押下中のとき以外
                // クオンタイズOFF状態だった場合は解除する
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    // Mirrors the guard in OnPreviewKeyDown. A Ctrl key-up with no recorded press,
                    // for example after OnLostFocus has cleared the state, leaves Quantize
                    // untouched.
                    if (!_vm.IsTemporaryQuantizeOff)
                    {
                        break;
                    }
                    // The setting is restored first and the flag cleared afterwards, so Quantize
                    // returns to the value saved when Ctrl was pressed.
                    _vm.Quantize = _vm.PrevQuantizeType;
                    _vm.IsTemporaryQuantizeOff = false;

                    args.Handled = true;
                    break;

                case Key.LeftShift:
                case Key.RightShift:
                    _vm.EditorMode.RequestReleaseTemporaryPencilTool();

                    args.Handled = true;
                    break;
                // When Alt is involved, a release arrives as Key.System, so the Shift and Ctrl
                // branches above do not run. The current Keyboard.Modifiers decide what is still
                // held. For example, releasing Shift while holding Alt leaves only Alt, so the
                // third check releases the pencil tool and keeps the emotion tool.
                case Key.System:
                    // Taken together with the check at 408, this releases the pencil tool whenever
                    // Shift is no longer held, whether or not Alt still is.
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) == 0 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                    {
                        _vm.EditorMode.RequestReleaseTemporaryPencilTool();
                    }
                    // Releasing Alt itself leaves Alt out of the modifiers, so this releases the
                    // emotion tool as well as the timer poll does.
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) == 0)
                    {
                        _vm.EditorMode.RequestReleaseTemporaryEmotionTool();
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                    {
                        _vm.EditorMode.RequestReleaseTemporaryPencilTool();
                    }

                    // Altキーを押しながらCtrlを押した時に、クオンタイズOFFのオーバーライドが解除されてしまうのを防ぐ処理
                    if (_vm.IsTemporaryQuantizeOff && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    {
                        // Restores the quantize setting only when Ctrl has also been released. If
                        // Ctrl is still down, the override stays active.
                        _vm.Quantize = _vm.PrevQuantizeType;
                        _vm.IsTemporaryQuantizeOff = false;
                    }

                    args.Handled = true;
                    break;

                case Key.LeftAlt:
                case Key.RightAlt:
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// 演奏パラメーター領域流分のコントロールサイズが変更された時のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">ルーティングイベントの引数</param>
        private void OnParameterViewSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // 高さの最小値以下には設定できないようにする
            if (this._vm.ControlParameterAreaHeight.Value < _parameterControlMinHeight &&
                this.xSplitter.Visibility == Visibility.Visible)
            {
                // The minimum is enforced only while the splitter is visible. For example, a
                // height of 30 becomes 47.
                this._vm.ControlParameterAreaHeight = new GridLength(_parameterControlMinHeight);
            }

            // リサイズ可能な高さの最大値の算出
            var maximumHeight = this.xMainGrid.ActualHeight
                - this.xMainGrid.RowDefinitions[0].ActualHeight
                - this.xMainGrid.RowDefinitions[4].ActualHeight
                - _parameterControlResizeMargin;

            // 高さの最大値以上には設定できないようにする
            if (maximumHeight < this._vm.ControlParameterAreaHeight.Value)
            {
                // The limit is the grid height minus rows 0 and 4 and the 7-pixel margin. For
                // example, 600 - 30 - 20 - 7 = 543, so a height of 560 becomes 543. This check
                // runs last, so when the limit falls below 47 the height ends at that limit.
                this._vm.ControlParameterAreaHeight = new GridLength(maximumHeight);
            }
        }

        /// <summary>フォーカスが外れたイベント処理</summary>
        /// <param name="sender">イベントの送信オブジェクト</param>
        /// <param name="args">イベントの引数</param>
        private void OnLostFocus(object sender, RoutedEventArgs args)
        {
            // Runs before the window checks, so quantize is restored even when no main window is
            // found. A Ctrl release after focus has moved elsewhere would not reach
            // OnPreviewKeyUp.
            _vm.ClearTemporaryQuantizeSettings();

            var window = Application.Current?.MainWindow as MainWindow;
            if (window == null)
            {
                return;
            }
            var focused = FocusManager.GetFocusedElement(window);

            // Moving focus between the piano roll and the parameter control keeps the temporary
            // pencil and emotion tools. Focus moving anywhere else, or to nothing, clears them.
            if (!(focused is PianorollView) &&
                !(focused is ParameterControl))
            {
                _vm.EditorMode.ClearTemporarySettings();
            }
        }

        /// <summary>
        /// スクロールビューの位置が変わった時の処理
        /// </summary>
        /// <param name="sender">イベントの送信</param>
        /// <param name="args">情報</param>
        private void ScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            if (!(sender is ScrollViewer src))
            {
                return;
            }

            // All four viewers share this handler and are told apart by their x:Name. Scrolling a
            // partner viewer raises that viewer's ScrollChanged in turn. The zero-change checks
            // end the echo, because the echoed offset equals the current one.
            switch (src.Name)
            {
                case "xRulerViewer":
                    // The ruler drives horizontal scrolling of the piano roll and the parameter
                    // area.
                    if (args.HorizontalChange != 0)
                    {
                        this.xPianorollViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                        this.xParameterViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    }
                    break;
                case "xPianorollHeaderViewer":
                    if (args.VerticalChange != 0)
                    {
                        this.xPianorollViewer.ScrollToVerticalOffset(args.VerticalOffset);
                    }
                    break;
                case "xPianorollViewer":
                    {
                        // ScrollChanged bubbles up, so events raised by nested scroll viewers of
                        // other types also arrive here and are ignored.
                        if (!(args.OriginalSource is ZoomScrollViewer))
                        {
                            return;
                        }

                        if (!(sender is ZoomScrollViewer scrollViewer))
                        {
                            return;
                        }

                        // During playback, when not recording and this viewer's IsEnableAutoScroll
                        // is false, the main view model's AutoScrollMode is set to TemporaryOff
                        // and the viewer's flag is set back to true.
                        if (App.AudioEngine?.IsPlaying == true)
                        {
                            if (this._vm?.IsRecording() == false)
                            {
                                if (!scrollViewer.IsEnableAutoScroll)
                                {
                                    if ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel main)
                                    {
                                        main.AutoScrollMode = AutoScrollMode.TemporaryOff;
                                        scrollViewer.IsEnableAutoScroll = true;
                                    }
                                }
                            }
                        }

                        if (args.HorizontalChange != 0)
                        {
                            this.xRulerViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                            this.xParameterViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                        }

                        if (args.VerticalChange != 0)
                        {
                            this.xPianorollHeaderViewer.ScrollToVerticalOffset(args.VerticalOffset);
                        }

                        // This calls the view model's UpdateViewport, not this control's method of
                        // the same name.
                        this._vm.UpdateViewport();
                    }
                    break;
                case "xParameterViewer":
                    {
                        if (!(sender is ZoomScrollViewer))
                        {
                            return;
                        }

                        if (!(sender is ZoomScrollViewer scrollViewer))
                        {
                            return;
                        }

                        if (App.AudioEngine?.IsPlaying == true)
                        {
                            if (this._vm?.IsRecording() == false)
                            {
                                if (!scrollViewer.IsEnableAutoScroll)
                                {
                                    if ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel main)
                                    {
                                        main.AutoScrollMode = AutoScrollMode.TemporaryOff;
                                        scrollViewer.IsEnableAutoScroll = true;
                                    }
                                }
                            }
                        }

                        if (args.HorizontalChange != 0)
                        {
                            this.xRulerViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                            this.xPianorollViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                        }

                        // The view model's viewport update is skipped while the parameter control
                        // has a height of 0.
                        if (this.xParameterView.xParameterControl1.ActualHeight != 0)
                        {
                            this._vm.UpdateViewport();
                        }
                    }
                    break;
                default:
                    // Any other viewer wired to this handler throws, so a new synced viewer needs
                    // its own case.
                    throw new System.ApplicationException("想定外のスクロールビューのイベント");
            }
        }

        /// <summary>
        /// ブレスボタンクリック時の処理
        /// </summary>
        /// <param name="sender">イベントの送信</param>
        /// <param name="args">情報</param>
        private void OnClickBreathBypass(object sender, RoutedEventArgs args)
        {
            if (!((Application.Current?.MainWindow as MainWindow)?.xStyleDiv?.DataContext is StyleViewModel styleVM))
            {
                return;
            }

            var managerInActivePart = styleVM?.GetEffectManagerInActivePart();
            var breath = managerInActivePart?.GetMidiEffectByType(VSM.VSMMidiEffectType.Breath);
            if (breath == null)
            {
                return;
            }

            // Passes the opposite of the current bypass state, so each click flips the breath
            // effect between bypassed and active.
            styleVM.OnClickBreathBypass(!breath.IsBypassed);
        }

        /// <summary>
        /// ピアノロールを先頭初期表示位置へ移動
        /// </summary>
        public void InitializePianorollViewerScroll()
        {
            this.xPianorollViewer.ScrollToHorizontalOffset(0);
            // Scrolls to the vertical middle of the piano roll. For example, a ScrollableHeight of
            // 2000 gives an offset of 1000.
            var offset = this.xPianorollViewer.ScrollableHeight / 2;
            this.xPianorollViewer.ScrollToVerticalOffset(offset);
            this.UpdateViewport();
        }

        /// <summary>
        /// ビューポートの描画更新
        /// </summary>
        public void UpdateViewport()
        {
            // The rectangle uses content coordinates, made from the scroll offset and the viewport
            // size. For example, an offset of (1200, 800) with a 900×500 viewport gives Left 1200
            // and Right 2100. Some canvases receive only Left and Right, the horizontal range.
            var rect = new Rect(
                this.xPianorollViewer.HorizontalOffset,
                this.xPianorollViewer.VerticalOffset,
                this.xPianorollViewer.ViewportWidth,
                this.xPianorollViewer.ViewportHeight);
            this.xPianorollView.xCanvasBase.UpdateViewportLinear(rect);
            this.xPianorollView.xCanvasNote.UpdateViewportLinear(rect.Left, rect.Right);
            this.xPianorollView.xCanvasBackgroundNote.UpdateViewportLinear(rect);
            this.xPianorollView.xCanvasPitchCurve.UpdateViewportLinear(rect.Left, rect.Right);
            this.xPianorollView.xCanvasEmotionRenderedWave.UpdateViewportLinear(rect.Left, rect.Right);
            this.xPianorollView.xCanvasEmotionPhoneme.UpdateViewportLinear(rect);

            // The parameter area scrolls vertically on its own, so it needs a second rectangle
            // taken from its own viewer.
            rect = new Rect(
                this.xParameterViewer.HorizontalOffset,
                this.xParameterViewer.VerticalOffset,
                this.xParameterViewer.ViewportWidth,
                this.xParameterViewer.ViewportHeight);
            this.xParameterView.xParameterControl1.xCanvasBase.UpdateViewportLinear(rect);
            this.xParameterView.xParameterControl1.xCanvasLine.UpdateViewportLinear(rect.Left, rect.Right);
            this.xParameterView.xParameterControl1.xCanvasBreakPoint.UpdateViewportBinary(rect);
        }

        /// <summary>
        /// コンテンツ情報更新時のコールバック
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="typeFlags">通知対象オブジェクトの型</param>
        /// <param name="observer">通知情報</param>
        /// <param name="addition">追加情報</param>
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.None)
            {
                return;
            }

            // Compared with ==, so a flag value that combines Sequence with other flags does not
            // take this branch.
            if (typeFlags == UpdateViewTypeFlag.Sequence)
            {
                var styleVM = (Application.Current?.MainWindow as MainWindow)?.xStyleDiv?.DataContext as StyleViewModel;
                if (styleVM != null)
                {
                    styleVM.BreathBypassDidChangedEvent += new BreathBypassDidChangedEventHandler(OnBreathBypassDidChanged);
                }
            }
        }

        /// <summary>
        /// ブレスボタンを再表示
        /// </summary>
        public void RefreshBreathBypassButton()
        {
            var styleVM = (Application.Current?.MainWindow as MainWindow)?.xStyleDiv?.DataContext as StyleViewModel;
            var managerInActivePart = styleVM?.GetEffectManagerInActivePart();
            var breath = managerInActivePart?.GetMidiEffectByType(VSM.VSMMidiEffectType.Breath);
            // If the style view model, its active part's effect manager or the breath effect is
            // missing, the button is left unchanged.
            if (breath == null)
            {
                return;
            }

            // Checked means the breath effect is active, which is the opposite of IsBypassed.
            this.xBreathToggleButton.IsChecked = !breath.IsBypassed;
        }

        /// <summary>
        /// Handler for the style view model's BreathBypassDidChangedEvent. It applies the same
        /// inversion as RefreshBreathBypassButton, so the button shows checked when breath is not
        /// bypassed.
        /// </summary>
        private void OnBreathBypassDidChanged(bool isBypassed)
        {
            this.xBreathToggleButton.IsChecked = !isBypassed;
        }
    }
}
