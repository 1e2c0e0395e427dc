/*
 * Draws the track editor's ruler, which has three parts: a measure scale with bar numbers, the
 * repeat range (a bar plus start and end markers), and a song-position indicator. Setup is
 * deferred to the first Loaded that finds a TrackEditorViewModel. At that point it resolves and
 * freezes brushes, adds the indicator path to the guide canvas, attaches mouse behaviors chosen by
 * the audio engine's connect mode, and subscribes to the view model's update event. UpdateView
 * then routes each update flag to full rebuilds or in-place updates. Horizontal zoom and the
 * indicator's position are applied through transforms instead of redrawing geometry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
    public partial class RulerView : TrackViewBase {

        #region 固有プロパティ
        /// <summary>
        /// Write-only wrapper around the dependency property. Its change callback sets ScaleX on
        /// the one ScaleTransform shared by the guide, marker and scale canvases, so a single value
        /// zooms all three at once.
        /// </summary>
        public double ViewCanvasHorizontalZoom {
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }
        #endregion

        #region 依存関係プロパティ
        /// <summary>
        ///  表示キャンバス拡大率
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(RulerView), new PropertyMetadata(1.0,
                (d, e) => {
                    (d as RulerView)._scaleTransform.ScaleX = (double)e.NewValue;
                }));

        /// <summary>
        ///  曲位置
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(RulerView), new PropertyMetadata((VSMAbsTick)(-1),
                (d, e) => { (d as RulerView).SongPositionPropertyChanged(e); }));

        /// <summary>
        ///  曲位置
        /// </summary>
        public VSMAbsTick SongPosition {
            // Only this class reads the position, in MoveSongPosition. The metadata default is
            // tick -1, and each change runs SongPositionPropertyChanged to move the indicator.
            private get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }
        #endregion

        #region フィールド
        /// <summary>
        /// These pens and brushes stay null until OnRulerViewLoaded resolves them from resources.
        /// Each one is frozen when it can be.
        /// </summary>
        private Pen _measureLinePen;
        private Pen _beatLinePen;
        private Brush _foregroundBrush;
        /// <summary>
        /// In VST connect mode both the normal and the selected marker brush come from the same
        /// VSTi resource, so a selected marker looks the same as an unselected one.
        /// </summary>
        private Brush _repeateMarkerNormalBrush;
        private Brush _repeateMarkerSelectedBrush;
        private Brush _repeateBarBrush;

        /// <summary>
        /// The repeat bar and both markers are 18 units tall and aligned to the bottom of the
        /// marker canvas. The end marker is shifted 4 units left so that its right edge lands on
        /// the end tick.
        /// </summary>
        private const double _repeatMarkerWidth = 4;
        private const double _repeatMarkerHeight = 18;
        /// <summary>
        /// A measure narrower than this starts beat-line hiding and measure thinning in
        /// DrawScaleCanvas.
        /// </summary>
        private const double _minMeasureWidth = 30;

        /// <summary>
        /// One instance is assigned to three canvases in the constructor. Replacing it rather than
        /// changing ScaleX would break the link to the zoom property.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform(1, 1);
        /// <summary>
        /// The indicator geometry is built around x = 0, and this translate alone places it at the
        /// current song position.
        /// </summary>
        private TranslateTransform _songPosTranslate = new TranslateTransform(0, 0);
        private Path _pathSongPos = new Path();

        /// <summary>
        /// Result of a hit test. TargetMarker stays null when no repeat marker is under the point.
        /// </summary>
        public struct FindObjectArgs
        {
            public UIRepeatMarker TargetMarker;

            public FindObjectArgs(UIRepeatMarker uiMarker) {
                TargetMarker = uiMarker;
            }
        };
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Only the zoom transforms are wired here. Work that needs DataContext and resources waits
        /// for Loaded.
        /// </summary>
        public RulerView() {
            InitializeComponent();
            xGuideCanvas.RenderTransform = _scaleTransform;
            xMarkerCanvas.RenderTransform = _scaleTransform;
            xScaleCanvas.RenderTransform = _scaleTransform;
            Loaded += OnRulerViewLoaded;
        }

        /// <summary>
        /// If DataContext is not a TrackEditorViewModel, the method returns while still subscribed,
        /// so it runs again on the next Loaded. It unsubscribes itself only after a full setup.
        /// </summary>
        private void OnRulerViewLoaded(object sender, RoutedEventArgs args) {
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null) { return; }

            // Offsets the canvases by the view model's left margin so that tick 0 lines up with
            // the track area.
            xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);

            AudioEngine ae = App.AudioEngine;
            // Outside VST mode, the context menu's placement rectangle follows this view's
            // ContextMenuPlacementRectangle one way.
            if (ae != null && App.AudioEngine.ConnectMode != global::Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST) {
                var binding = new System.Windows.Data.Binding("ContextMenuPlacementRectangle");
                binding.Source = this;
                binding.Mode = System.Windows.Data.BindingMode.OneWay;
                System.Windows.Data.BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, binding);
            }
            #region リソース参照
            _measureLinePen = new Pen(this.FindResource("TrackEditorRulerViewMeasureLineBrush") as Brush, 1);
            if (_measureLinePen.CanFreeze) { _measureLinePen.Freeze(); }
            _beatLinePen = new Pen(this.FindResource("TrackEditorRulerViewBeatLineBrush") as Brush, 1);
            if (_beatLinePen.CanFreeze) { _beatLinePen.Freeze(); }
            _foregroundBrush = this.FindResource("RulerViewForegroundBrush") as Brush;

            // The connect mode decides which resource keys the marker brushes come from.
            if (ae != null && ae.ConnectMode != global::Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST) {
                _repeateMarkerNormalBrush = this.FindResource("RepeatMarkerNormalBrush") as Brush;
                _repeateMarkerSelectedBrush = this.FindResource("RepeatMarkerSelectedBrush") as Brush;
            } else {
                _repeateMarkerNormalBrush = this.FindResource("RepeatMarkerVSTiBrush") as Brush;
                _repeateMarkerSelectedBrush = this.FindResource("RepeatMarkerVSTiBrush") as Brush;
            }
            if (_repeateMarkerNormalBrush.CanFreeze) { _repeateMarkerNormalBrush.Freeze(); }
            if (_repeateMarkerSelectedBrush.CanFreeze) { _repeateMarkerSelectedBrush.Freeze(); }

            _repeateBarBrush = this.FindResource("RepeatBarBrush") as Brush;
            if (_repeateBarBrush.CanFreeze) { _repeateBarBrush.Freeze(); }
            #endregion

            // Placeholder geometry. DrawSongPosition replaces it with the marker shape on a full
            // redraw.
            _pathSongPos.Data = new LineGeometry();
            _pathSongPos.Style = this.FindResource("SongPositionStyle") as Style;
            _pathSongPos.RenderTransform = _songPosTranslate;
            _pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(_pathSongPos);

            // The idle and jump-to-song-position behaviors are always added. The three start/end
            // marker behaviors are added only when the engine is absent or not in VST mode.
            var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(this);
            behaviors.Add(new RulerViewIdleBehavior());
            if (ae != null && ae.ConnectMode !=global::Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST) {
                behaviors.Add(new RulerViewStartEndMarkerJumpBehavior());
                behaviors.Add(new RulerViewStartEndMarkerMoveWaitBehavior());
                behaviors.Add(new RulerViewStartEndMarkerMoveBehavior());
            }
            behaviors.Add(new RulerViewJumpSongPositionBehavior());

            // In VST mode the context menu is hidden, matching the missing marker behaviors and
            // the missing placement binding.
            if (ae != null && ae.ConnectMode == global::Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST) {
                xContextMenu.Visibility = Visibility.Hidden;
            }

            // From here on, UpdateView receives the view model's redraw notifications.
            vm.UpdateViewEvent += UpdateView;

            Loaded -= OnRulerViewLoaded;
        }
        #endregion

        #region View領域とUI領域の判定
        /// <summary>
        /// Scans the marker canvas children in insertion order and returns the first UIRepeatMarker
        /// whose IsHit accepts the point. Because DrawMarkerCanvas adds the start marker before the
        /// end marker, the start marker wins when both are hit.
        /// </summary>
        public FindObjectArgs FindObject(Point pt) {
            FindObjectArgs args = new FindObjectArgs(null);
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;

            if (vm == null) { return args; }

            #region リピートマーカーエリア：座標を含むUIがあるか？
            foreach (object child in xMarkerCanvas.Children) {
                UIRepeatMarker ui = (child as UIRepeatMarker);
                if (ui != null && ui.IsHit(vm, pt)) {
                    args.TargetMarker = ui;
                    return args;
                }
            }
            #endregion
            return args;
        }
        #endregion

        #region 表示更新イベントコールバック
        /// <summary>
        /// 表示更新
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="typeFlags">更新領域</param>
        /// <param name="observer">更新情報</param>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null) {
            if (typeFlags == UpdateViewTypeFlag.None) { return; }
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;

            if (vm == null) { return; }

            // The numeric flag value minus one selects the case: 1 gives a full rebuild, 2 gives a
            // refresh, 5 and 7 rebuild only the scale, and 6 refreshes only the markers. Any other
            // value, including a combination of flags, does nothing.
            int typeFlag = (int)typeFlags - 1;
            switch (typeFlag) {
            // Full rebuild. The marker canvas is recreated from scratch and the indicator shape is
            // rebuilt, but the indicator is not moved here.
            case 0:
                DrawScaleCanvas(vm);
                DrawMarkerCanvas(vm);
                DrawSongPosition();
                break;

            // Refresh path. The scale is still rebuilt, but the existing marker elements are moved
            // in place and the indicator is repositioned from SongPosition.
            case 1:
                DrawScaleCanvas(vm);
                RedrawMarkerCanvas(vm);
                MoveSongPosition(vm);
                break;

            case 4:
            case 6:
                DrawScaleCanvas(vm);
                break;

            case 5:
                RedrawMarkerCanvas(vm);
                break;

            default:
                break;
            }
        }

        /// <summary>
        /// スケール部分の描画
        /// </summary>
        private void DrawScaleCanvas(TrackEditorViewModel vm) {
            // Clears the scale canvas and adds one UIMeasureRuler per shown measure, from bar 0
            // until a bar's start tick passes SongEnd.
            if (vm?.Sequence == null) { return; }
            xScaleCanvas.Children.Clear();
            // The offset only changes the printed bar number, not any position.
            int measureOffset = Settings.Default.Application_MeasureOffset;
            // The time signature carries forward, so a bar without its own event reuses the last
            // one seen.
            VSMTimeSigEvent timeSig = vm.Sequence.DefaultTimeSigValue;
            bool isHideBeatLine = false;
            double hidden_width = 0;
            for (int bar = 0; ; bar++) {
                int tick = vm.Sequence.GetTickFromBar(bar).Tick;
                if (tick > vm.SongEnd.Tick) {
                    break;
                }

                // 指定Barの拍子を取得
                WIVSMTimeSig wiTimeSig = vm.GetTimeSigFromPosBar(bar);
                timeSig = wiTimeSig != null ? wiTimeSig.Value : timeSig;

                // MeasureWidth is the width of a 4/4 measure, scaled by Numer/Denom. For example,
                // with MeasureWidth 80 a 3/4 bar gives (80 / 4) * 3 = 60 and 4/4 gives 80.
                double width = (vm.MeasureWidth / timeSig.Denom) * timeSig.Numer;

                // Thinning logic. A drawn bar narrower than 30 is drawn without beat lines. The
                // bars after it are skipped entirely until their widths, added to its own, reach
                // 30. With 10-wide bars, bar 0 is drawn (sum 10), bars 1 and 2 are skipped (sums
                // 20 and 30, then reset), and bar 3 is drawn next, so one bar in three appears.
                if (isHideBeatLine) {
                    hidden_width += width;
                    if (hidden_width >= _minMeasureWidth) {
                        isHideBeatLine = false;
                        hidden_width = 0;
                    }
                }
                else {
                    // ビートライン
                    if (width < _minMeasureWidth) {
                        hidden_width = width;
                        isHideBeatLine = true;
                    }

                    // X is computed without zoom. The canvas ScaleTransform stretches it
                    // afterwards.
                    double X = tick * vm.WidthPerTick;
                    double Y = 0;
                    // Bar 0 shows as "1" when the offset is 0. An offset of -1 makes it show "0".
                    string barNumber = (bar + measureOffset + 1).ToString();  // 通常メジャー1開始
                    // The label size follows the canvas's ActualHeight at draw time, which is 0
                    // before layout.
                    double size = xScaleCanvas.ActualHeight * 0.5;
                    Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

                    FormattedText formatedNumber = new FormattedText(barNumber, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size, _foregroundBrush);
                    // Each ruler is only as wide as its own measure, even when the following bars
                    // are skipped by thinning. Its height leaves 3 units free at the bottom.
                    UIMeasureRuler uiElement = new UIMeasureRuler() {
                        TimeSigValue = timeSig,
                        MeasureLinePen = _measureLinePen,
                        BeatLinePen = _beatLinePen,

                        IsHideBeatLine = isHideBeatLine,
                        FormattedNumber = formatedNumber,
                        Height = xScaleCanvas.ActualHeight - 3.0,
                        Width = width,
                        SnapsToDevicePixels = false,
                    };
                    xScaleCanvas.Children.Add(uiElement);
                    Canvas.SetLeft(uiElement, X);
                    Canvas.SetTop(uiElement, Y);
                }
            }
        }

        /// <summary>
        /// マーカー部分の描画（新規作成）
        /// </summary>
        private void DrawMarkerCanvas(TrackEditorViewModel vm) {
            // The canvas is cleared before the null check, so the markers vanish when there is no
            // sequence. Children are added as bar, then start, then end, so both markers draw
            // above the bar.
            xMarkerCanvas.Children.Clear();
            if (vm?.Sequence == null) { return; }

            VSMLoopRange loopRange = vm.Sequence.LoopRange;

            // The bar spans TickBegin to TickEnd. For example, with begin 480, end 1920 and 0.1
            // width per tick, it sits at left 48 with width 144.
            UIRepeatBar uiRepeatBar = new UIRepeatBar() {
                IsRepeatPlayback = vm.IsRepeatPlayback,
                Time = loopRange.TickBegin,
                Length = loopRange.TickEnd - loopRange.TickBegin,
                Width = (loopRange.TickEnd - loopRange.TickBegin) * vm.WidthPerTick,
                Height = _repeatMarkerHeight,
                Background = _repeateBarBrush
            };
            double rbarX = loopRange.TickBegin * vm.WidthPerTick;
            double rbarY = xMarkerCanvas.ActualHeight - _repeatMarkerHeight;
            xMarkerCanvas.Children.Add(uiRepeatBar);
            Canvas.SetLeft(uiRepeatBar, rbarX);
            Canvas.SetTop(uiRepeatBar, rbarY);

            UIRepeatMarker uiRepeatStart = new UIRepeatMarker() {
                IsStartMarker = true,
                Time = loopRange.TickBegin,
                Width = _repeatMarkerWidth,
                Height = _repeatMarkerHeight,
                Background = _repeateMarkerNormalBrush
            };
            double startX = loopRange.TickBegin * vm.WidthPerTick;
            double startY = xMarkerCanvas.ActualHeight - _repeatMarkerHeight;
            xMarkerCanvas.Children.Add(uiRepeatStart);
            Canvas.SetLeft(uiRepeatStart, startX);
            Canvas.SetTop(uiRepeatStart, startY);

            UIRepeatMarker uiRepeatEnd = new UIRepeatMarker() {
                IsStartMarker = false,
                Time = loopRange.TickEnd,
                Width = _repeatMarkerWidth,
                Height = _repeatMarkerHeight,
                Background = _repeateMarkerNormalBrush
            };
            // The end marker's right edge sits on TickEnd. In the same example, 1920 * 0.1 = 192,
            // so its left is 188.
            double endX = loopRange.TickEnd * vm.WidthPerTick - _repeatMarkerWidth;
            double endY = xMarkerCanvas.ActualHeight - _repeatMarkerHeight;
            xMarkerCanvas.Children.Add(uiRepeatEnd);
            Canvas.SetLeft(uiRepeatEnd, endX);
            Canvas.SetTop(uiRepeatEnd, endY);
        }

        /// <summary>
        /// マーカー部分の描画（更新）
        /// </summary>
        private void RedrawMarkerCanvas(TrackEditorViewModel vm) {
            // Moves the existing bar and markers in place, keeping the same element instances. It
            // stops at the first missing element, so if the bar is absent nothing changes, and if
            // the start marker is absent the end marker is left alone.
            if (vm?.Sequence == null) { return; }
            VSMLoopRange loopRange = vm.Sequence.LoopRange;

            // リピートバー：UIエレメントを取得して更新
            IEnumerable<UIRepeatBar> enumBar = xMarkerCanvas.Children.OfType<UIRepeatBar>();
            if (enumBar.Count() == 0) { return; }
            var repeatBar = enumBar.First();
            repeatBar.IsRepeatPlayback = vm.IsRepeatPlayback;
            repeatBar.Time = loopRange.TickBegin;
            repeatBar.Length = loopRange.TickEnd - loopRange.TickBegin;
            repeatBar.Width = (loopRange.TickEnd - loopRange.TickBegin) * vm.WidthPerTick;
            double rbarX = loopRange.TickBegin * vm.WidthPerTick;
            double rbarY = xMarkerCanvas.ActualHeight - _repeatMarkerHeight;
            Canvas.SetLeft(repeatBar, rbarX);
            Canvas.SetTop(repeatBar, rbarY);
            // A re-render is requested so the element draws with the new values, not only at its
            // new position.
            repeatBar.InvalidateVisual();

            // リピート開始マーカー
            IEnumerable<UIRepeatMarker> enumStart = from ui in xMarkerCanvas.Children.OfType<UIRepeatMarker>()
                                                    where ui.IsStartMarker
                                                    select ui;
            if (enumStart.Count() == 0) { return; }
            var startMarker = enumStart.First();
            startMarker.Time = loopRange.TickBegin;
            double startX = loopRange.TickBegin * vm.WidthPerTick;
            double startY = xMarkerCanvas.ActualHeight - _repeatMarkerHeight;
            Canvas.SetLeft(startMarker, startX);
            Canvas.SetTop(startMarker, startY);
            startMarker.InvalidateVisual();

            // リピート終端マーカー
            IEnumerable<UIRepeatMarker> enumEnd = from ui in xMarkerCanvas.Children.OfType<UIRepeatMarker>()
                                                  where !ui.IsStartMarker
                                                  select ui;
            if (enumEnd.Count() == 0) { return; }
            var endMarker = enumEnd.First();
            endMarker.Time = loopRange.TickEnd;
            double endX = loopRange.TickEnd * vm.WidthPerTick - _repeatMarkerWidth;
            double endY = xMarkerCanvas.ActualHeight - _repeatMarkerHeight;
            Canvas.SetLeft(endMarker, endX);
            Canvas.SetTop(endMarker, endY);
            endMarker.InvalidateVisual();
        }
        #endregion

        #region 依存プロパティコールバック
        /// <summary>
        /// 曲位置の変化時
        /// </summary>
        /// <param name="args">イベント引数</param>
        private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args) {
            // Does nothing until DataContext is a TrackEditorViewModel.
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null) { return; }

            MoveSongPosition(vm);
        }
        #endregion

        #region 曲位置描画
        /// <summary>
        /// 曲位置の描画
        /// </summary>
        private void DrawSongPosition() {
            // The shape is a vertical line from the bottom up to one third of the height, topped
            // by a downward triangle one third high and one third wide. For h = 30, the line runs
            // from (0,30) to (0,10) and the triangle's corners are (-5,0), (5,0) and (0,10).
            // InvariantCulture keeps '.' as the decimal point so that Geometry.Parse can read the
            // comma-separated points.
            double h = xGuideCanvas.ActualHeight;
            double half = h / 3;
            double zeroHalf = half * 1;
            string pathData = string.Format(System.Globalization.CultureInfo.InvariantCulture, "M {0},{1} L {2},{3} L {4},{5} L {6},{7} L {8},{9}",
                                             0, h, 0, half, 0 - zeroHalf / 2, 0, 0 + zeroHalf / 2, 0, 0, half);
            _pathSongPos.Data = Geometry.Parse(pathData);
        }
        #endregion

        #region 曲位置移動
        /// <summary>
        /// 曲位置の移動
        /// </summary>
        private void MoveSongPosition(TrackEditorViewModel vm) {
            // The tick times the width per tick gives the unzoomed offset, and the guide canvas's
            // zoom scales it along with everything else. Tick 960 at 0.1 gives X = 96. The default
            // tick -1 places the indicator just left of 0.
            _songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
        }
        #endregion
    }
}
