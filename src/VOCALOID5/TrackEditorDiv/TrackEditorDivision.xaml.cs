/*
 * Handles input and scrolling for the track editor area. The key, wheel and focus handlers change
 * zoom sliders, the temporary quantize state and the temporary pencil tool through _vm.
 * ScrollChanged keeps the ruler, time-signature, tempo, master, track and foundation viewers at
 * one horizontal offset, and the track and header viewers at one vertical offset. After each sync
 * it calls _vm.UpdateViewport or the lane refreshes. The public Update*Viewport methods turn a
 * viewer's offsets and viewport size into a Rect and hand it to that viewer's canvases. Ctrl and
 * Shift work in pairs: key-down saves or sets the temporary state, and key-up or focus loss
 * restores or clears it.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    
    
    public partial class TrackEditorDivision : global::System.Windows.Controls.UserControl {
        /// <summary>
        /// AddOwner reuses the dependency property registered on MainWindow instead of registering
        /// a new one, so this control shares its identity and default metadata.
        /// </summary>
        public static readonly global::System.Windows.DependencyProperty LowerZoneKindProperty = MainWindow.LowerZoneKindProperty.AddOwner(typeof(TrackEditorDivision));
        
        /// <summary>
        /// This is only a CLR wrapper; WPF bindings and XAML call GetValue and SetValue directly,
        /// so logic added to this getter or setter would be skipped for them.
        /// </summary>
        public LowerZoneKindEnum LowerZoneKind {
            get {
                return (LowerZoneKindEnum)(this.GetValue(LowerZoneKindProperty));
            }
            set {
                this.SetValue(LowerZoneKindProperty, value);
            }
        }
        public TrackEditorDivision() {
            this.InitializeComponent();
            // WPF throws InvalidOperationException if ItemsSource is set while the Items
            // collection still holds entries added in XAML, so it is emptied first.
            this.xQuantizeComboBox.Items.Clear();
			this.xQuantizeComboBox.ItemsSource = global::System.Enum.GetValues(typeof(QuantizeTypeEnum));
            // SelectedIndex is set from the enum's numeric value once ItemsSource is assigned, as an
            // empty list would drop it. This relies on QuantizeTypeEnum values running 0, 1, 2… in
            // declaration order, matching the list from Enum.GetValues.
            this.xQuantizeComboBox.SelectedIndex = ((global::System.UInt16)(this._vm.Quantize));
        }
        
        /// <summary>
        /// Preview is the tunnelling event, so it runs before child controls see the key. Nothing
        /// is handled if the main window is not a MainWindow, if _vm is null, or if a TextBox has
        /// focus, so typing H, G, Ctrl or Shift into a text field is left alone.
        /// </summary>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs args) {
            MainWindow mainWindow = (global::System.Windows.Application.Current?.MainWindow) as MainWindow;
            if (_vm == null || mainWindow == null) {
                return;
            }
            var obj = global::System.Windows.Input.FocusManager.GetFocusedElement(mainWindow);
            if (obj is global::System.Windows.Controls.TextBox) {
                return;
            }
            switch (args.Key) {
            // H zooms in, or G zooms out, one offset step; with Shift held the vertical slider
            // moves instead of the horizontal one.
            case global::System.Windows.Input.Key.H:
                if ((global::System.Windows.Input.Keyboard.Modifiers & global::System.Windows.Input.ModifierKeys.Shift) != 0) {
                    // Math.Min clamps at the maximum: with a slider at 4.6, an offset of 0.5 and a
                    // maximum of 5, the result is Min(5, 5.1) = 5, not 5.1.
                    _vm.SliderVerticalZoom = global::System.Math.Min(_vm.VerticalZoomMaximum, _vm.SliderVerticalZoom + _vm.VerticalZoomOffset);
                }
                else {
                    _vm.SliderHorizontalZoom = global::System.Math.Min(_vm.HorizontalZoomMaximum, _vm.SliderHorizontalZoom + _vm.HorizontalZoomOffset);
                }
                args.Handled = true;
                break;

            case global::System.Windows.Input.Key.G:
                if ((global::System.Windows.Input.Keyboard.Modifiers & global::System.Windows.Input.ModifierKeys.Shift) != 0) {
                    // Math.Max clamps at the minimum in the same way, so repeated presses stop at
                    // the limit.
                    _vm.SliderVerticalZoom = global::System.Math.Max(_vm.VerticalZoomMinimum, _vm.SliderVerticalZoom - _vm.VerticalZoomOffset);
                }
                else {
                    _vm.SliderHorizontalZoom = global::System.Math.Max(_vm.HorizontalZoomMinimum, _vm.SliderHorizontalZoom - _vm.HorizontalZoomOffset);
                }
                args.Handled = true;
                break;

            case global::System.Windows.Input.Key.LeftCtrl:
            case global::System.Windows.Input.Key.RightCtrl:
                // A held Ctrl sends repeated key-down events. Without this flag, the second repeat
                // would copy Off into PrevQuantizeType and key-up would then restore Off.
                if (!_vm.IsTemporaryQuantizeOff) {
                    _vm.IsTemporaryQuantizeOff = true;
                    // The current setting must be saved before it is overwritten with Off;
                    // swapping these two lines would lose it.
                    _vm.PrevQuantizeType = _vm.Quantize;
                    _vm.Quantize = QuantizeTypeEnum.Off;
                    args.Handled = true;
                }
                break;

            case global::System.Windows.Input.Key.LeftShift:
            case global::System.Windows.Input.Key.RightShift:
                // Handled takes the request's return value, so a declined request lets the Shift
                // key keep routing to other handlers.
                args.Handled = _vm.EditorMode.RequestSetTemporaryPencilTool();
                break;
            }
        }
        
        /// <summary>
        /// Mirrors OnPreviewKeyDown, with the same window, null and TextBox guards. A Ctrl press
        /// that key-down never took, such as one made while a TextBox had focus, leaves the flag
        /// false, so its release does not touch Quantize.
        /// </summary>
        private void OnPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs args) {
            MainWindow mainWindow = (global::System.Windows.Application.Current?.MainWindow) as MainWindow;
            if (_vm == null || mainWindow == null) {
                return;
            }
            var obj = global::System.Windows.Input.FocusManager.GetFocusedElement(mainWindow);
            if (obj is global::System.Windows.Controls.TextBox) {
                return;
            }
            switch (args.Key) {
            case global::System.Windows.Input.Key.LeftCtrl:
            case global::System.Windows.Input.Key.RightCtrl:
                if (_vm.IsTemporaryQuantizeOff) {
                    // The saved type is restored before the flag is cleared, which marks the pair
                    // as finished for the next Ctrl press.
                    _vm.Quantize = _vm.PrevQuantizeType;
                    _vm.IsTemporaryQuantizeOff = false;
                    args.Handled = true;
                }
                break;

            case global::System.Windows.Input.Key.LeftShift:
            case global::System.Windows.Input.Key.RightShift:
                // As with key-down, the Shift release is only marked handled when the request
                // reports success.
                args.Handled = _vm.EditorMode.RequestReleaseTemporaryPencilTool();
                break;
            }
        }
        
        /// <summary>
        /// Once focus leaves this control, tunnelling key-up events go to the new focus and no
        /// longer reach OnPreviewKeyUp here. This handler clears the temporary state instead.
        /// Quantize settings are cleared on every focus loss. EditorMode's temporary settings are
        /// kept only when focus moves to one of the four track views, so moving between those lanes
        /// keeps a temporary pencil tool.
        /// </summary>
        private void OnLostFocus(object sender, global::System.Windows.RoutedEventArgs args) {
            _vm.ClearTemporaryQuantizeSettings();
            MainWindow mainWindow = (global::System.Windows.Application.Current?.MainWindow) as MainWindow;
            if (mainWindow == null) {
                return;
            }
            var obj = global::System.Windows.Input.FocusManager.GetFocusedElement(mainWindow);
            if (!(obj is TrackView) && !(obj is TempoTrackView) && !(obj is MasterTrackView) && !(obj is TimeSigTrackView)) {
                _vm.EditorMode.ClearTemporarySettings();
            }
        }
        
        /// <summary>
        /// Wheel handling by modifier: Shift+Ctrl zooms horizontally, Shift alone scrolls one line
        /// left or right, Ctrl alone zooms vertically. With no modifier the event is left
        /// unhandled, so the ScrollViewer's own vertical scroll runs. A positive Delta, wheel
        /// turned away from the user, zooms in or scrolls left. A Delta of 0 takes the else
        /// branches.
        /// </summary>
        private void PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs args) {
            System.Windows.Controls.ScrollViewer scrollViewer = sender as System.Windows.Controls.ScrollViewer;
            if (scrollViewer == null) {
                return;
            }
            // Shift is tested first, so Shift+Ctrl reaches the horizontal zoom branch rather than
            // the Ctrl-only vertical zoom.
            if ((global::System.Windows.Input.Keyboard.Modifiers & global::System.Windows.Input.ModifierKeys.Shift) != 0) {
                if ((global::System.Windows.Input.Keyboard.Modifiers & global::System.Windows.Input.ModifierKeys.Control) != 0) {
                    if (args.Delta > 0) {
                        _vm.SliderHorizontalZoom = global::System.Math.Min(_vm.HorizontalZoomMaximum, _vm.SliderHorizontalZoom + _vm.HorizontalZoomOffset);
                    }
                    else {
                        _vm.SliderHorizontalZoom = global::System.Math.Max(_vm.HorizontalZoomMinimum, _vm.SliderHorizontalZoom - _vm.HorizontalZoomOffset);
                    }
                    args.Handled = true;
                    return;
                }
                if (args.Delta > 0) {
                    scrollViewer.LineLeft();
                }
                else {
                    scrollViewer.LineRight();
                }
                args.Handled = true;
            }
            else {
                if ((global::System.Windows.Input.Keyboard.Modifiers & global::System.Windows.Input.ModifierKeys.Control) != 0) {
                    if (args.Delta > 0) {
                        _vm.SliderVerticalZoom = global::System.Math.Min(_vm.VerticalZoomMaximum, _vm.SliderVerticalZoom + _vm.VerticalZoomOffset);
                    }
                    else {
                        _vm.SliderVerticalZoom = global::System.Math.Max(_vm.VerticalZoomMinimum, _vm.SliderVerticalZoom - _vm.VerticalZoomOffset);
                    }
                    args.Handled = true;
                    return;
                }
            }
        }
        
        /// <summary>
        /// ScrollChanged bubbles, so scrolling in a nested ScrollViewer also reaches this handler.
        /// The OriginalSource check keeps only the viewer's own changes. Viewers are matched by
        /// their XAML Name, so renaming one in XAML silently turns off its sync.
        /// </summary>
        private void ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs args) {
            System.Windows.Controls.ScrollViewer sv = sender as System.Windows.Controls.ScrollViewer;
            if (sv == null) {
                return;
            }
            if (!(sv.Equals(args.OriginalSource))) {
                return;
            }
            string name = sv.Name;
            // Any horizontal scroll of the ruler is copied to every other horizontal viewer. Each
            // copied scroll comes back through this handler for the viewer it moved, and the chain
            // ends once no offset changes.
            if ((name == "xRulerViewer")) {
                if ((args.HorizontalChange != 0)) {
                    this.xTimeSigViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTempoTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xMasterTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xFoundationViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    // UpdateViewport follows every horizontal sync, so the visible range is
                    // recomputed from the new offset.
                    _vm.UpdateViewport();
                }
                return;
            }
            if ((name == "xTimeSigViewer")) {
                if ((args.HorizontalChange != 0)) {
                    this.xRulerViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTempoTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xMasterTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xFoundationViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    _vm.UpdateViewport();
                }
                return;
            }
            if ((name == "xTempoTrackViewer")) {
                if ((args.HorizontalChange != 0)) {
                    this.xRulerViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTimeSigViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xMasterTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xFoundationViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    _vm.UpdateViewport();
                }
                return;
            }
            if ((name == "xMasterTrackViewer")) {
                if ((args.HorizontalChange != 0)) {
                    this.xRulerViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTimeSigViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTempoTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xFoundationViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    _vm.UpdateViewport();
                }
                return;
            }
            // This branch runs on every ScrollChanged of the track viewer, including changes of
            // extent or viewport size, not only user scrolls. During playback without recording,
            // while IsEnableAutoScroll is false, it sets the main AutoScrollMode to TemporaryOff
            // and turns IsEnableAutoScroll on.
            if ((name == "xTrackViewer")) {
                ZoomScrollViewer zsv = (sv as ZoomScrollViewer);
                if (zsv == null) {
                    return;
                }
                if ((_vm.IsPlaying && !_vm.IsRecording && !zsv.IsEnableAutoScroll)) {
                    MainViewModel mainVM = (global::System.Windows.Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
                    if ((mainVM != null)) {
                        mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
                        zsv.IsEnableAutoScroll = true;
                    }
                }
                // When one event carries both horizontal and vertical change, only UpdateViewport
                // runs; neither the other horizontal viewers nor the header viewer are moved in
                // that case.
                if (((args.HorizontalChange != 0) 
                            && (args.VerticalChange != 0))) {
                    _vm.UpdateViewport();
                    return;
                }
                if ((args.HorizontalChange != 0)) {
                    this.xRulerViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTimeSigViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xTempoTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xMasterTrackViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    this.xFoundationViewer.ScrollToHorizontalOffset(args.HorizontalOffset);
                    _vm.UpdateViewport();
                    return;
                }
                // A vertical-only scroll moves the header viewer to match, then refreshes the
                // volume and panpot lane canvases.
                if ((args.VerticalChange != 0)) {
                    this.xHeaderViewer.ScrollToVerticalOffset(args.VerticalOffset);
                    _vm.UpdateTrackVolumeViewport();
                    _vm.UpdatePanpotViewport();
                }
                return;
            }
            // The header viewer drives the track viewer back, so whichever of the two is scrolled
            // vertically, the other follows.
            if ((name == "xHeaderViewer")) {
                if ((args.VerticalChange != 0)) {
                    this.xTrackViewer.ScrollToVerticalOffset(args.VerticalOffset);
                    _vm.UpdateTrackVolumeViewport();
                    _vm.UpdatePanpotViewport();
                }
                return;
            }
        }
        
        /// <summary>
        /// A resize changes ViewportWidth and ViewportHeight, so the visible range is recomputed;
        /// senders that are not ScrollViewers are ignored.
        /// </summary>
        private void OnTrackViewerSizeChanged(object sender, global::System.Windows.SizeChangedEventArgs e) {
            var _ = sender as global::System.Windows.Controls.ScrollViewer;
            if (_ == null) {
                return;
            }
            _vm.UpdateViewport();
        }
        
        /// <summary>
        /// HorizontalOffset and VerticalOffset give the top-left of the visible area in content
        /// coordinates. With HorizontalOffset 1200 and ViewportWidth 800, the Rect spans X 1200 to
        /// Right 2000. Both tempo canvases receive the same full Rect.
        /// </summary>
        public void UpdateTempoViewport() {
            global::System.Windows.Rect viewport = new global::System.Windows.Rect(this.xTempoTrackViewer.HorizontalOffset,
                                               this.xTempoTrackViewer.VerticalOffset,
                                               this.xTempoTrackViewer.ViewportWidth,
                                               this.xTempoTrackViewer.ViewportHeight);
            xTempoTrackView.xBreakPointCanvas.UpdateViewportBinary(viewport);
            xTempoTrackView.xLineCanvas.UpdateViewportLinear(viewport);
        }
        
        /// <summary>
        /// Builds the Rect the same way as UpdateTempoViewport, but from the master track viewer,
        /// and passes it to the master track's two canvases.
        /// </summary>
        public void UpdateMasterVolumeViewport() {
            global::System.Windows.Rect viewport = new global::System.Windows.Rect(this.xMasterTrackViewer.HorizontalOffset,
                                               this.xMasterTrackViewer.VerticalOffset,
                                               this.xMasterTrackViewer.ViewportWidth,
                                               this.xMasterTrackViewer.ViewportHeight);
            xMasterTrackView.xBreakPointCanvas.UpdateViewportBinary(viewport);
            xMasterTrackView.xLineCanvas.UpdateViewportLinear(viewport);
        }
        
        /// <summary>
        /// Every VolumeLaneControl in the track stack panel gets a Rect built from the track
        /// viewer; other children are skipped. The breakpoint canvas gets the whole Rect, while the
        /// line canvas gets only the horizontal span from Left to Right.
        /// </summary>
        public void UpdateTrackVolumeViewport() {
            foreach (var trackControl in this.xTrackView.xTrackStackPanel.Children) {
                if (trackControl is VolumeLaneControl) {
                    VolumeLaneControl volumeLaneControl = (trackControl as VolumeLaneControl);
                    if (volumeLaneControl == null) {
                        return;
                    }
                    global::System.Windows.Rect viewport = new global::System.Windows.Rect(this.xTrackViewer.HorizontalOffset,
                                                       this.xTrackViewer.VerticalOffset,
                                                       this.xTrackViewer.ViewportWidth,
                                                       this.xTrackViewer.ViewportHeight);
                    volumeLaneControl.xBreakPointCanvas.UpdateViewportBinary(viewport);
                    volumeLaneControl.xLineCanvas.UpdateViewportLinear(viewport.Left, viewport.Right);
                }
            }
        }

        /// <summary>
        /// Same pattern as UpdateTrackVolumeViewport, applied to each PanpotLaneControl's
        /// breakpoint and line canvases.
        /// </summary>
        public void UpdatePanpotViewport() {
            foreach (var trackControl in this.xTrackView.xTrackStackPanel.Children) {
                if (trackControl is PanpotLaneControl) {
                    PanpotLaneControl panpotLaneControl = (trackControl as PanpotLaneControl);
                    if (panpotLaneControl == null) {
                        return;
                    }
                    global::System.Windows.Rect viewport = new global::System.Windows.Rect(this.xTrackViewer.HorizontalOffset,
                                                       this.xTrackViewer.VerticalOffset,
                                                       this.xTrackViewer.ViewportWidth,
                                                       this.xTrackViewer.ViewportHeight);
                    panpotLaneControl.xBreakPointCanvas.UpdateViewportBinary(viewport);
                    panpotLaneControl.xLineCanvas.UpdateViewportLinear(viewport.Left, viewport.Right);
                }
            }
        }
        
        /// <summary>
        /// Audio tracks have only a wave canvas, and it receives just the horizontal span from the
        /// track viewer; vertical offset and height are not used.
        /// </summary>
        public void UpdateAudioWaveViewport() {
            foreach (var trackControl in this.xTrackView.xTrackStackPanel.Children) {
                if (trackControl is AudioTrackControl) {
                    AudioTrackControl audioTrackControl = (trackControl as AudioTrackControl);
                    if (audioTrackControl == null) {
                        return;
                    }
                    global::System.Windows.Rect viewport = new global::System.Windows.Rect(this.xTrackViewer.HorizontalOffset,
                                                       this.xTrackViewer.VerticalOffset,
                                                       this.xTrackViewer.ViewportWidth,
                                                       this.xTrackViewer.ViewportHeight);
                    audioTrackControl.xWaveCanvas.UpdateViewportLinear(viewport.Left, viewport.Right);
                }
            }
        }
    }
}
