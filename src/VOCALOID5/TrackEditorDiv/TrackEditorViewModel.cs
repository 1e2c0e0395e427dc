/*
 * View model behind the track editor. It holds zoom, quantize, repeat, tempo and song-position
 * state as dependency properties and turns MainViewModel notifications into UpdateViewEvent flags
 * for the view. Horizontal zoom works in two steps: a slider change first stretches the drawn
 * canvas, then a 300 ms timer redraws at the new zoom and resets the stretch. Editing operations
 * on tracks, parts, time signatures, tempos and volumes look up the open sequence through the main
 * window on each call and wrap their changes in a Transaction. It also runs MIDI keyboard
 * recording, which starts with playback and is written into new parts when playback stops or the
 * sequence closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TrackEditor部のビューモデル
    /// </summary>
    public class TrackEditorViewModel : EditorViewModelBase
    {
        #region フィールド（静的）

        /// <summary>
        /// WholeNote 基準Width
        /// </summary>
        private const double _wholeNoteBaseWidth = 100;

        /// <summary>
        /// 最大小節数
        /// </summary>
        private const int _measureCount = 999;

        /// <summary>
        /// パートの最小長（Tick）
        /// </summary>
        public static int MinPartLength => 8;

        #endregion

        #region 依存関係プロパティ

        /// <summary>
        /// The default end is 999 bars of 1920 ticks (1,918,080 ticks); UpdateSongEnd replaces it
        /// with the sequence's own tick for bar 999 once a sequence is known.
        /// </summary>
        public static readonly DependencyProperty SongEndProperty = DependencyProperty.Register(nameof(SongEnd), typeof(VSMAbsTick), typeof(TrackEditorViewModel), new PropertyMetadata(new VSMAbsTick(1920 * _measureCount)));

        public static readonly DependencyProperty SongWidthProperty = DependencyProperty.Register(nameof(SongWidth), typeof(double), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty SliderHorizontalZoomProperty = DependencyProperty.Register(nameof(SliderHorizontalZoom), typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
        {
            // まずキャンバスの拡大で追従し、操作が止まってから新しいズームで描き直す
            TrackEditorViewModel viewModel = (TrackEditorViewModel)d;
            // Canvas scale is the ratio of slider zoom to the zoom the canvas was drawn at.
            // Example: drawn at 2.0 with the slider moved to 3.0, the canvas is stretched by 1.5
            // until the redraw.
            viewModel.ViewCanvasHorizontalZoom = (double)e.NewValue / viewModel.ViewDrawHorizontalZoom;
            Settings.Default.Track_HorizontalZoom = (double)e.NewValue;
            viewModel.UpdateSongWidth();
            // Stop then Start restarts the 300 ms interval, so the redraw happens only after the
            // slider has been still that long. The null check covers the constructor, which sets
            // the slider before the timer exists.
            viewModel._horizontalZoomRedrawTimer?.Stop();
            viewModel._horizontalZoomRedrawTimer?.Start();
        }));

        public static readonly DependencyProperty SliderVerticalZoomProperty = DependencyProperty.Register(nameof(SliderVerticalZoom), typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
        {
            // レーンの高さはスライダーのズームに直接従うので、キャンバスは等倍のまま描き直す
            TrackEditorViewModel viewModel = (TrackEditorViewModel)d;
            Settings.Default.Track_VerticalZoom = (double)e.NewValue;
            viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.VerticalZoom);
        }));

        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = DependencyProperty.Register(nameof(ViewCanvasHorizontalZoom), typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty = DependencyProperty.Register(nameof(ViewCanvasVerticalZoom), typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(1.0));

        public static readonly DependencyProperty QuantizeProperty = DependencyProperty.Register(nameof(Quantize), typeof(QuantizeTypeEnum), typeof(TrackEditorViewModel), new PropertyMetadata(QuantizeTypeEnum.Quarter));

        public static readonly DependencyProperty AutoScrollModeProperty = MainViewModel.AutoScrollModeProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsRepeatPlaybackProperty = MainViewModel.IsRepeatPlaybackProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsRepeatEnabledProperty = MainViewModel.IsRepeatEnabledProperty.AddOwner(typeof(TrackEditorViewModel));

        /// <summary>
        /// The default of -1 marks no position. Every change goes to the view, and while recording
        /// it also moves the tick the recorder reads.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(TrackEditorViewModel), new PropertyMetadata((VSMAbsTick)(-1), (d, e) =>
        {
            TrackEditorViewModel viewModel = (TrackEditorViewModel)d;
            viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.SongPositon, null, e.NewValue);
            if (viewModel.IsRecording)
            {
                // Clamped at 0, so a negative song position never becomes a note or part tick.
                viewModel._recordingTick = Math.Max(0, ((VSMAbsTick)e.NewValue).Tick);
                viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.NowRecording);
            }
        }));

        public static readonly DependencyProperty HorizontalDragScrollProperty = DependencyProperty.Register(nameof(HorizontalDragScroll), typeof(double), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty VerticalDragScrollProperty = DependencyProperty.Register(nameof(VerticalDragScroll), typeof(double), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty LocalTempoModeProperty = DependencyProperty.Register(nameof(LocalTempoMode), typeof(bool), typeof(TrackEditorViewModel), new PropertyMetadata(false, (d, e) =>
        {
            TrackEditorViewModel viewModel = (TrackEditorViewModel)d;
            WIVSMSequence sequence = viewModel.Sequence;
            // グローバルテンポの有効状態はローカルテンポモードの逆
            if (sequence != null && sequence.GlobalTempo.IsEnabled == (bool)e.NewValue)
            {
                // The transaction is opened only when the sequence disagrees with the new mode.
                // UpdateGlobalTempo copies the sequence's own state into this property, so a
                // change made that way writes nothing back.
                using (var transaction = new Transaction(sequence, true))
                {
                    sequence.GlobalTempo.IsEnabled = !(bool)e.NewValue;
                }
            }
            viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.LocalTempoMode);
        }));

        public static readonly DependencyProperty GlobalTempoValueProperty = DependencyProperty.Register(nameof(GlobalTempoValue), typeof(int), typeof(TrackEditorViewModel), new PropertyMetadata(0));

        #endregion

        #region プロパティ

        /// <summary>
        /// Looked up on every access, so these return null while there is no main window or its
        /// DataContext is not a MainViewModel; most members below return early in that case.
        /// </summary>
        private static MainWindow Window => Application.Current?.MainWindow as MainWindow;

        private static MainViewModel MainVM => Window?.DataContext as MainViewModel;

        /// <summary>
        /// 現在開いているシーケンス
        /// </summary>
        public WIVSMSequence Sequence => MainVM?.Sequence;

        public WIVSMTrack ActiveTrack => MainVM?.ActiveTrack;

        public WIVSMMidiPart ActiveMidiPart => MainVM?.ActivePart as WIVSMMidiPart;

        public WIVSMAudioPart ActiveAudioPart => MainVM?.ActivePart as WIVSMAudioPart;

        public AutomationCalculator AutomationUI => MainVM?.AutomationUI;

        public WIVSMClipboard Clipboard { get; private set; }

        public EditorModeTE EditorMode { get; } = new EditorModeTE();

        public RealtimeRecorder Recorder { get; private set; }

        /// <summary>
        /// Recording is on exactly while a Recorder exists: StartRealtimeRecorder creates it and
        /// ClearRealtimeRecorder drops it.
        /// </summary>
        public bool IsRecording => Recorder != null;

        public bool IsPlaying => App.AudioEngine?.IsPlaying ?? false;

        public double WholeNoteBaseWidth => _wholeNoteBaseWidth;

        public int MeasureCount => _measureCount;

        /// <summary>
        /// 4/4拍子1小節（全音符）の幅（キャンバスを描いたときのズームでの幅）
        /// </summary>
        public double MeasureWidth { get; private set; }

        /// <summary>
        /// 1920 ticks make one 4/4 measure, so at a draw zoom of 1.0 each tick is 100 / 1920 ≈
        /// 0.052 units wide.
        /// </summary>
        public double WidthPerTick => MeasureWidth / 1920;

        /// <summary>
        /// The floors keep both values positive for any quantize: at least 0.1 in width and 1 tick.
        /// Example: a denominator of 8 gives 240 ticks and, at MeasureWidth 100, a width of 12.5.
        /// </summary>
        public double WidthPerQuantize => Math.Max(MeasureWidth / Quantize.GetDenom(), 0.1);

        public int TickPerQuantize => Math.Max((int)(1920d / Quantize.GetDenom()), 1);

        public double ViewLeftMargin => 0.0;

        public VSMAbsTick SongEnd
        {
            get { return (VSMAbsTick)GetValue(SongEndProperty); }
            private set { SetValue(SongEndProperty, value); }
        }

        /// <summary>
        /// 楽曲全体の表示幅（スライダーのズームでの幅）
        /// </summary>
        public double SongWidth
        {
            get { return (double)GetValue(SongWidthProperty); }
            private set { SetValue(SongWidthProperty, value); }
        }

        private void UpdateSongWidth()
        {
            // Uses the slider zoom, unlike MeasureWidth, which uses the draw zoom, so the scroll
            // extent follows the slider at once. Example: 999 bars of 1920 ticks at zoom 1.0 give
            // a width of 99,900.
            SongWidth = SongEnd.Tick * WholeNoteBaseWidth * SliderHorizontalZoom / 1920;
        }

        public double SliderHorizontalZoom
        {
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }

        public double SliderVerticalZoom
        {
            get { return (double)GetValue(SliderVerticalZoomProperty); }
            set { SetValue(SliderVerticalZoomProperty, value); }
        }

        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        public double ViewCanvasVerticalZoom
        {
            get { return (double)GetValue(ViewCanvasVerticalZoomProperty); }
            set { SetValue(ViewCanvasVerticalZoomProperty, value); }
        }

        /// <summary>
        /// キャンバスを描画したときのズーム
        /// </summary>
        private double ViewDrawHorizontalZoom { get; set; } = 1.0;

        /// <summary>
        /// Delays horizontal redraws; it is created in the constructor and restarted by the slider
        /// callback.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _horizontalZoomRedrawTimer;

        public double? HorizontalZoomCenter { get; set; }

        public double? VerticalZoomCenter { get; set; }

        public double VerticalScrollAfterZoom { get; set; }

        public double HorizontalZoomOffset { get; } = 0.4;

        public double VerticalZoomOffset { get; } = 0.1;

        public QuantizeTypeEnum Quantize
        {
            get { return (QuantizeTypeEnum)GetValue(QuantizeProperty); }
            set { SetValue(QuantizeProperty, value); }
        }

        /// <summary>
        /// AutoQuantize無効時，旧Quantize保管用
        /// </summary>
        public QuantizeTypeEnum PrevQuantizeType { get; set; } = QuantizeTypeEnum.Off;

        public bool IsTemporaryQuantizeOff { get; set; }

        public AutoScrollMode AutoScrollMode => (AutoScrollMode)GetValue(AutoScrollModeProperty);

        public bool IsRepeatPlayback
        {
            get { return (bool)GetValue(IsRepeatPlaybackProperty); }
            set { SetValue(IsRepeatPlaybackProperty, value); }
        }

        public bool IsRepeatEnabled
        {
            get { return (bool)GetValue(IsRepeatEnabledProperty); }
            set { SetValue(IsRepeatEnabledProperty, value); }
        }

        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        public double HorizontalDragScroll
        {
            get { return (double)GetValue(HorizontalDragScrollProperty); }
            set { SetValue(HorizontalDragScrollProperty, value); }
        }

        public double VerticalDragScroll
        {
            get { return (double)GetValue(VerticalDragScrollProperty); }
            set { SetValue(VerticalDragScrollProperty, value); }
        }

        /// <summary>
        /// ローカルテンポモード（グローバルテンポ無効）
        /// </summary>
        public bool LocalTempoMode
        {
            get { return (bool)GetValue(LocalTempoModeProperty); }
            set { SetValue(LocalTempoModeProperty, value); }
        }

        /// <summary>
        /// グローバルテンポ値（テンポ×100）
        /// </summary>
        public int GlobalTempoValue
        {
            get { return (int)GetValue(GlobalTempoValueProperty); }
            set { SetValue(GlobalTempoValueProperty, value); }
        }

        /// <summary>
        /// ヘッダビューで最後に選択したトラックのインデックス
        /// </summary>
        public ulong LastSelectedTrackIndex { get; set; }

        #endregion

        #region コマンド

        public DelegateCommand AddTrackCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand AddTimeSigCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand PartRenameCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand JoinMidiPartsCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand PartAudioMixdownCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand NormalizeWaveCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand ShowMixerDivisionCommand { get; private set; } = new DelegateCommand();

        public DelegateCommand ShowMediaDivisionCommand { get; private set; } = new DelegateCommand();

        #endregion

        #region イベント

        public event RendererObserverProgressEventHandler RendererProgressed;

        public event RendererObserverCompleteEventHandler RendererCompleted;

        public event UpdateViewEventHandler UpdateViewEvent;

        public UpdateViewModelDelegate UpdateViewModel;

        #endregion

        #region コンストラクタ

        public TrackEditorViewModel()
        {
            // The right-hand assignment runs first, so when the slider callback fires the draw
            // zoom already equals the slider and the canvas scale works out to 1.
            SliderHorizontalZoom = ViewDrawHorizontalZoom = Settings.Default.Track_HorizontalZoom;
            SliderVerticalZoom = Settings.Default.Track_VerticalZoom;
            // Set directly as well, because the slider callback runs only when the saved zoom
            // differs from the 0.0 default.
            ViewCanvasHorizontalZoom = 1.0;
            ViewCanvasVerticalZoom = 1.0;
            MeasureWidth = WholeNoteBaseWidth * ViewDrawHorizontalZoom;
            UpdateSongWidth();

            _horizontalZoomRedrawTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _horizontalZoomRedrawTimer.Tick += (s, e) =>
            {
                // One-shot: the timer stops itself, takes the slider zoom as the draw zoom,
                // rebuilds MeasureWidth and undoes the canvas stretch before the view redraws and
                // the viewports are refreshed.
                _horizontalZoomRedrawTimer.Stop();
                ViewDrawHorizontalZoom = SliderHorizontalZoom;
                MeasureWidth = WholeNoteBaseWidth * ViewDrawHorizontalZoom;
                ViewCanvasHorizontalZoom = 1.0;
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.HorizontalZoomed);
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.WidthRedraw);
                UpdateViewport();
            };

            // Each command opens its lower zone, or hides it when that zone is already shown.
            ShowMixerDivisionCommand.Set(parameter => ToggleLowerZone(LowerZoneKindEnum.Mixer));
            ShowMediaDivisionCommand.Set(parameter => ToggleLowerZone(LowerZoneKindEnum.Media));
        }

        #endregion

        #region 更新

        public void ConnectUpdateViewModel(MainViewModel vm)
        {
            // Keeps the main view model's delegate for direct calls and subscribes to its
            // notifications; a null argument does nothing.
            if (vm == null) return;
            UpdateViewModel = vm.UpdateViewModel;
            vm.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        public void DoUpdateViewModel(UpdateViewModelKind kind, object addition = null)
        {
            MainVM?.UpdateViewModel?.Invoke(kind, addition);
        }

        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs contextArg1 = null, object contextArg2 = null)
        {
            UpdateViewEvent?.Invoke(sender, typeFlags, contextArg1, contextArg2);
        }

        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserver:
                    if (addition is WIVSMUpdateObserver observer)
                    {
                        // Every observer passed in this way gets its own subscription to
                        // OnUpdateObserverNotified.
                        observer.Notified += OnUpdateObserverNotified;
                    }
                    break;

                case UpdateViewModelKind.RendererObserver:
                    if (addition is WIVSMRendererObserver renderer)
                    {
                        // Renderer progress and completion are raised again as this view model's
                        // own events, so views subscribe here and not to each observer.
                        renderer.Progressed += args => RendererProgressed?.Invoke(args);
                        renderer.Completed += args => RendererCompleted?.Invoke(args);
                    }
                    break;

                case UpdateViewModelKind.Sequence:
                    // A new sequence can bring other time signatures and another tempo, so the
                    // song end and the tempo display are refreshed before the view is told.
                    UpdateSongEnd();
                    UpdateGlobalTempo();
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence);
                    break;

                case UpdateViewModelKind.Clipboard:
                    Clipboard = addition as WIVSMClipboard;
                    break;

                case UpdateViewModelKind.RepeatMarker:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.RepeatMarker);
                    break;

                case UpdateViewModelKind.ActivePart:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePart, null, addition);
                    break;

                case UpdateViewModelKind.Selection:
                    if (addition is UpdateEventType eventType)
                    {
                        switch (eventType)
                        {
                            case UpdateEventType.TimeSig: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSelection); break;
                            case UpdateEventType.Tempo: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TempoSelection); break;
                            case UpdateEventType.MasterVolume: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.MasterVolumeSelection); break;
                            case UpdateEventType.Track: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackSelection); break;
                            case UpdateEventType.TrackVolume: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackVolumeSelection); break;
                            case UpdateEventType.Panpot: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PanpotSelection); break;
                            case UpdateEventType.Part: UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelection); break;
                        }
                    }
                    break;

                case UpdateViewModelKind.TimeSigs:
                    UpdateSongEnd();
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfos);
                    break;

                case UpdateViewModelKind.MeasureOffset:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.MeasureOffset);
                    break;

                case UpdateViewModelKind.PartName:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartName);
                    break;

                case UpdateViewModelKind.EditedTrackControl:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, addition as UpdateObserverNotifyEventArgs);
                    break;

                case UpdateViewModelKind.ImportedTempoTimeSig:
                    UpdateSongEnd();
                    UpdateGlobalTempo();
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfos);
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TempoSectionInfos);
                    break;

                case UpdateViewModelKind.ClosingSequence:
                    // Closing a sequence ends any recording and writes what was recorded into new
                    // parts.
                    ClearRealtimeRecorder();
                    break;
            }
        }

        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
        {
            // Time signature changes move where bar 999 falls, so the song end is recomputed;
            // tempo or sequence changes refresh the global tempo display instead.
            if (args.ObjectsType == typeof(WIVSMTimeSig))
            {
                UpdateSongEnd();
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigUpdated, args);
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfos, args);
            }
            else if (args.ObjectsType == typeof(WIVSMTempo) || args.ObjectsType == typeof(WIVSMSequence))
            {
                UpdateGlobalTempo();
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TempoTrackUpdate, args);
            }
            // Raised for every notification, after any type-specific flags.
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, args);
        }

        /// <summary>
        /// 楽曲の終端は最大小節数の先頭
        /// </summary>
        private void UpdateSongEnd()
        {
            if (Sequence == null) return;
            // The bar-to-tick conversion goes through the sequence, so measures longer or shorter
            // than 4/4 move the end away from the 1920 × 999 default.
            SongEnd = Sequence.GetTickFromBar(MeasureCount);
            UpdateSongWidth();
        }

        private void UpdateGlobalTempo()
        {
            if (Sequence == null) return;
            GlobalTempoValue = Sequence.GlobalTempo.Value;
            // Setting LocalTempoMode here also runs its callback, which finds the sequence already
            // matching and only asks the view to redraw.
            LocalTempoMode = !Sequence.GlobalTempo.IsEnabled;
        }

        public void UpdateViewport()
        {
            // Refreshes all five lane viewports at once; each single method below does the same
            // for one lane.
            TrackEditorDivision div = Window?.xTrackEditorDiv;
            if (div == null) return;
            div.UpdateTempoViewport();
            div.UpdateMasterVolumeViewport();
            div.UpdateTrackVolumeViewport();
            div.UpdatePanpotViewport();
            div.UpdateAudioWaveViewport();
        }

        public void UpdateTempoViewport() => Window?.xTrackEditorDiv?.UpdateTempoViewport();

        public void UpdateMasterVolumeViewport() => Window?.xTrackEditorDiv?.UpdateMasterVolumeViewport();

        public void UpdateTrackVolumeViewport() => Window?.xTrackEditorDiv?.UpdateTrackVolumeViewport();

        public void UpdatePanpotViewport() => Window?.xTrackEditorDiv?.UpdatePanpotViewport();

        public void UpdateAudioWaveViewport() => Window?.xTrackEditorDiv?.UpdateAudioWaveViewport();

        #endregion

        #region 座標変換

        /// <summary>
        /// 位置をTickに変換
        /// </summary>
        /// <param name="isQuantize">true: 丸めない生のTick（幅・当たり判定）、false: クオンタイズ単位に丸める</param>
        public int CalcViewPositionToTick(double viewLeft, bool isQuantize = false, bool isCeil = false)
        {
            // The cast truncates toward zero. Example: viewLeft 250 at WidthPerTick 0.05 gives
            // tick 5000, which isQuantize false then passes to CalcQuantizeTick for rounding.
            int tick = (int)(viewLeft / WidthPerTick);
            return isQuantize ? tick : CalcQuantizeTick(new VSMAbsTick(tick), true, isCeil).Tick;
        }

        /// <summary>
        /// Tickをクオンタイズ単位に丸める（切り捨て、または切り上げ）
        /// </summary>
        public VSMAbsTick CalcQuantizeTick(VSMAbsTick tick, bool isQuantize = true, bool isCeil = false)
        {
            int unit = TickPerQuantize;
            // A unit of 1 or less leaves the tick unchanged, as does isQuantize false.
            if (!isQuantize || unit <= 1) return tick;
            // Math.Floor on a double also rounds negatives down. Example with unit 480: 1000 gives
            // 960, and -100 gives -480.
            int q = (int)Math.Floor((double)tick.Tick / unit) * unit;
            // Ceil adds one unit only when the tick is off the grid: 1000 becomes 1440, while 960
            // stays 960.
            if (isCeil && q != tick.Tick) q += unit;
            return new VSMAbsTick(q);
        }

        public double CalcTickToViewPosition(int tick)
        {
            return tick * WidthPerTick;
        }

        /// <summary>
        /// 水平ズームの下限を、全パートがちょうど表示に収まるズームにする（現在のズームより上にはしない）
        /// </summary>
        public void OptimizeHorizontalZoomIndexMinimum()
        {
            ZoomScrollViewer viewer = Window?.xTrackEditorDiv?.xTrackViewer;
            if (viewer == null || Sequence == null) return;
            // endTick becomes the latest end of any part in any track; with no parts it stays 0
            // and the minimum is left as it is.
            int endTick = 0;
            foreach (WIVSMTrack track in Sequence.Tracks)
            {
                foreach (WIVSMPart part in track.Parts)
                {
                    endTick = Math.Max(endTick, part.AbsEnd.Tick);
                }
            }
            if (endTick <= 0) return;
            // The zoom that fits is the viewport width divided by the width of endTick at zoom 1.
            // Example: viewport 1000 and parts ending at tick 19200 (10 measures, 1000 wide at
            // zoom 1) give 1.0. Math.Min keeps the minimum from rising above the current zoom.
            viewer.SetHorizontalSliderMinimum(Math.Min(SliderHorizontalZoom, viewer.ViewportWidth / (endTick * WholeNoteBaseWidth / 1920)));
        }

        #endregion

        #region クオンタイズ

        public void ClearTemporaryQuantizeSettings()
        {
            // Undoes only a temporary off state, restoring the quantize saved in PrevQuantizeType.
            if (IsTemporaryQuantizeOff)
            {
                IsTemporaryQuantizeOff = false;
                Quantize = PrevQuantizeType;
            }
        }

        #endregion

        #region アクティブ

        public void SetActivePartAndTrack(WIVSMPart part) => MainVM?.SetActivePartAndTrack(part);

        public void ChangeActivePartAndTrack(List<WIVSMPart> selectedParts) => MainVM?.ChangeActivePartAndTrack(selectedParts);

        #endregion

        #region トラック

        /// <summary>
        /// メニューからのトラック追加（パラメータはトラックの種類）
        /// </summary>
        public void AddTrack(object parameter)
        {
            // Midi is used when parameter is null; a VSMTrackType is taken as it is, and anything
            // else is parsed from its text.
            VSMTrackType type = VSMTrackType.Midi;
            if (parameter is VSMTrackType t)
            {
                type = t;
            }
            else if (parameter != null)
            {
                Enum.TryParse(parameter.ToString(), out type);
            }

            using (var transaction = new Transaction(Sequence, true))
            {
                // false means insert after the last selected track rather than always at the end.
                WIVSMTrack track = AddTrack(type, false);
                transaction.Result = (track != null);
                if (transaction.Result)
                {
                    // On success the new track becomes the only selected one, and its index
                    // becomes the insertion point for the next add or paste.
                    SelectAllTracks(false);
                    track.IsSelected = true;
                    LastSelectedTrackIndex = Sequence.IndexOf(track);
                }
                else if (Sequence?.LastError == VSMResult.MaxNumTrack)
                {
                    // Reaching the track limit gives a warning; any other failure gives an error
                    // that names the track type.
                    MessageBoxDeliverer.GeneralWarning(Application.Current.MainWindow, Resources.MsgBox_Track_Count_Limit_Warning);
                }
                else
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, type == VSMTrackType.Audio ? Resources.MsgBox_Add_AudioTrack_Error : Resources.MsgBox_Add_MIDITrack_Error);
                }
            }
            DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
        }

        /// <summary>
        /// トラックを追加する。atEnd なら末尾、そうでなければ最後に選択したトラックの次に挿入する
        /// </summary>
        public WIVSMTrack AddTrack(VSMTrackType type, bool atEnd)
        {
            if (Sequence == null) return null;

            // The default index is the end of the track list.
            ulong index = Sequence.NumTrack;
            if (!atEnd && Sequence.HasSelectedTrack)
            {
                // Clamped so a stale LastSelectedTrackIndex cannot point past the end. Example:
                // with 4 tracks, last selected 3 gives index 4 (the end), and last selected 1
                // gives index 2.
                index = Math.Min(Sequence.NumTrack, LastSelectedTrackIndex + 1);
            }
            // The name counts from the track count before insertion: with 3 tracks the new one is
            // "4 VOCALOID" or "4 Audio".
            string name = type == VSMTrackType.Audio ? $"{Sequence.NumTrack + 1} Audio" : $"{Sequence.NumTrack + 1} VOCALOID";
            WIVSMTrack track = Sequence.InsertTrackEx(index, type, name);
            if (track == null) return null;
            // A track that gets no effect block counts as a failure and null is returned.
            if (App.EffectEngine.SetEffectBlock(track) == null) return null;
            track.Color = type == VSMTrackType.Audio ? Settings.Default.Application_AudioTrackColor : Settings.Default.Application_VOCALOIDTrackColor;
            // The result is wrapped in the type-specific class for the caller.
            if (type == VSMTrackType.Midi)
            {
                return new WIVSMMidiTrack(track);
            }
            return new WIVSMAudioTrack(track);
        }

        public void RemoveSelectedTracks()
        {
            if (Sequence == null || !Sequence.HasSelectedTrack) return;
            using (var transaction = new Transaction(Sequence, true))
            {
                foreach (WIVSMTrack track in Sequence.SelectedTracks)
                {
                    // Stops at the first failed removal, leaving Result false.
                    transaction.Result = Sequence.RemoveTrack(track);
                    if (!transaction.Result) break;
                }
            }
            DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
        }

        public void CopySelectedTracksOnHeaderView()
        {
            if (Sequence == null || Clipboard == null || !Sequence.HasSelectedTrack) return;
            Clipboard.ClearAll();
            Clipboard.PushTracks(Sequence.SelectedTracks);
        }

        public void CutSelectedTracksOnHeaderView()
        {
            // Copy runs first, so the clipboard holds the tracks before they are removed.
            CopySelectedTracksOnHeaderView();
            RemoveSelectedTracks();
        }

        /// <summary>
        /// コピーしたトラックを最後に選択したトラックの次（無選択なら末尾）に貼り付ける
        /// </summary>
        public void PasteTracksOnHeaderView()
        {
            if (Sequence == null || Clipboard == null || Clipboard.NumTrack == 0) return;
            // Same insertion rule as AddTrack: after the last selected track, clamped to the end,
            // or at the end when nothing is selected.
            ulong index = Sequence.HasSelectedTrack ? Math.Min(Sequence.NumTrack, LastSelectedTrackIndex + 1) : Sequence.NumTrack;
            using (var transaction = new Transaction(Sequence, true))
            {
                for (ulong i = 0; i < Clipboard.NumTrack; i++)
                {
                    // Checked before each track, so a paste that would pass the limit inserts what
                    // fits and then warns.
                    if (Sequence.NumTrack >= Sequence.MaxNumTrack)
                    {
                        MessageBoxDeliverer.GeneralWarning(Application.Current.MainWindow, Resources.MsgBox_Track_Count_Limit_Warning);
                        break;
                    }
                    // index + i keeps the clipboard order, placing the tracks one after another
                    // from index on.
                    WIVSMTrack track = Sequence.DuplicateTrack(index + i, Clipboard.GetTrack(i));
                    transaction.Result = track != null && App.EffectEngine.SetEffectBlock(track) != null;
                    if (!transaction.Result)
                    {
                        MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_Add_Track_Error);
                        break;
                    }
                }
            }
            DoUpdateView(this, UpdateViewTypeFlag.TrackSelection);
        }

        /// <summary>
        /// Mute, solo and record buttons forward to the mixer view model; nothing happens when the
        /// mixer division has none.
        /// </summary>
        public void MuteButton_Click(WIVSMTrack track) => MixerVM?.MuteButton_Click(track);

        public void SoloButton_Click(WIVSMTrack track) => MixerVM?.SoloButton_Click(track);

        public void RecButton_Click(WIVSMTrack track) => MixerVM?.RecButton_Click(track);

        private static MixerDiv.MixerViewModel MixerVM => Window?.xMixerDiv?.DataContext as MixerDiv.MixerViewModel;

        private void ToggleLowerZone(LowerZoneKindEnum kind)
        {
            MainWindow window = Window;
            if (window == null) return;
            // Acts as a toggle on the main window's lower zone.
            if (window.LowerZoneKind == kind)
            {
                window.HideLowerZone();
            }
            else
            {
                window.ShowLowerZone(kind);
            }
        }

        #endregion

        #region 選択

        public void SelectAllTracks(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMTrack track in Sequence.Tracks) track.IsSelected = isSelect;
        }

        public void SelectAllTimeSigs(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMTimeSig timeSig in Sequence.TimeSigs) timeSig.IsSelected = isSelect;
        }

        public void SelectAllTempos(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMTempo tempo in Sequence.Tempos) tempo.IsSelected = isSelect;
        }

        public void SelectAllMasterVolumes(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMMasterVolume volume in Sequence.MasterVolumes) volume.IsSelected = isSelect;
        }

        public void SelectAllParts(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMTrack track in Sequence.Tracks) track.SetSelectedAllParts(isSelect);
        }

        public void SelectAllTrackVolumes(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMTrack track in Sequence.Tracks) track.SetSelectedAllVolumes(isSelect);
        }

        public void SelectAllTrackPanpots(bool isSelect)
        {
            if (Sequence == null) return;
            foreach (WIVSMTrack track in Sequence.Tracks) track.SetSelectedAllPanpots(isSelect);
        }

        /// <summary>
        /// トラックビューで表示中（折り畳まれていない）レーンのオブジェクトを全て選択する
        /// </summary>
        public void SelectAllObjectsOnTrackView()
        {
            if (Sequence == null) return;
            foreach (WIVSMTrack track in Sequence.Tracks)
            {
                // Folded lanes are skipped, so hidden parts, volumes or panpots keep their
                // selection state.
                if (!track.IsFoldedTrackLane) track.SetSelectedAllParts(true);
                if (!track.IsFoldedVolumeLane) track.SetSelectedAllVolumes(true);
                if (!track.IsFoldedPanpotLane) track.SetSelectedAllPanpots(true);
            }
        }

        #endregion

        #region 編集

        public void CopySelectedObjectsOnAllTrackViews()
        {
            if (Sequence == null || Clipboard == null) return;
            // The clipboard is emptied first, so it holds only the current selection of all six
            // object kinds.
            Clipboard.ClearAll();
            Clipboard.PushTimeSigs(Sequence.SelectedTimeSigs);
            Clipboard.PushTempos(Sequence.SelectedTempos);
            Clipboard.PushMasterVolumes(Sequence.SelectedMasterVolumes);
            Clipboard.PushParts(Sequence.SelectedParts);
            Clipboard.PushTrackVolumes(Sequence.SelectedTrackVolumes);
            Clipboard.PushPanpots(Sequence.SelectedPanpots);
        }

        public void CutSelectedObjectsOnAllTrackViews()
        {
            CopySelectedObjectsOnAllTrackViews();
            RemoveSelectedObjectsOnAllTrackViews();
        }

        public void RemoveSelectedObjectsOnAllTrackViews()
        {
            if (Sequence == null) return;
            using (var transaction = new Transaction(Sequence, true))
            {
                // Each removal runs only if all earlier ones succeeded; the first failure leaves
                // Result false and skips the rest.
                transaction.Result = Sequence.RemoveTimeSigsEx(Sequence.SelectedTimeSigs);
                transaction.Result = transaction.Result && Sequence.RemoveTempos(Sequence.SelectedTempos);
                transaction.Result = transaction.Result && Sequence.RemoveMasterVolumes(Sequence.SelectedMasterVolumes);
                transaction.Result = transaction.Result && Sequence.RemoveParts(Sequence.SelectedParts);
                transaction.Result = transaction.Result && Sequence.RemoveTrackVolumes(Sequence.SelectedTrackVolumes);
                transaction.Result = transaction.Result && Sequence.RemovePanpots(Sequence.SelectedPanpots);
            }
            DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
        }

        /// <summary>
        /// クリップボードの内容を再生位置に貼り付ける。dest があれば全てそのトラックへ、なければコピー元のトラックへ
        /// </summary>
        public void PasteObjects(WIVSMTrack dest)
        {
            WIVSMSequence sequence = Sequence;
            WIVSMClipboard clip = Clipboard;
            if (sequence == null || clip == null) return;

            // Earliest position of anything on the clipboard; a Min of int.MaxValue means every
            // list was empty, and nothing is pasted.
            int first = new[]
            {
                clip.GetFirstPositionPushedTimeSigs(sequence),
                clip.GetFirstPositionPushedTempos(),
                clip.GetFirstPositionPushedMasterVolumes(),
                clip.GetFirstPositionPushedParts(),
                clip.GetFirstPositionPushedTrackVolumes(),
                clip.GetFirstPositionPushedPanpots(),
            }.Min();
            if (first == int.MaxValue) return;
            // This shift moves the earliest item to the playhead, with a negative playhead taken
            // as 0. Example: earliest at 3840 and playhead at 960 give an offset of -2880, so a
            // part copied at 4800 lands at 1920.
            int offset = Math.Max(0, SongPosition.Tick) - first;

            using (var transaction = new Transaction(sequence, true))
            {
                // Every selection is cleared before pasting.
                SelectAllTimeSigs(false);
                SelectAllTempos(false);
                SelectAllMasterVolumes(false);
                SelectAllParts(false);
                SelectAllTrackVolumes(false);
                SelectAllTrackPanpots(false);

                // Sequence-wide objects go first; each later loop runs only while Result is still
                // true.
                transaction.Result = sequence.PasteTimeSig(clip, offset) && sequence.PasteTempo(clip, offset) && sequence.PasteMasterVolume(clip, offset);
                for (ulong i = 0; i < clip.NumMidiPart && transaction.Result; i++)
                {
                    WIVSMMidiPart part = clip.GetMidiPart(i);
                    // Each part goes to dest or to its source track, and counts as a failure when
                    // that track is missing or of the other type.
                    WIVSMTrack track = PasteTarget(dest, part.Parent, VSMTrackType.Midi);
                    WIVSMPart newPart = track?.DuplicatePart(new VSMAbsTick(part.AbsPosition.Tick + offset), part);
                    transaction.Result = newPart != null && App.EffectEngine.SetEffectBlock(newPart) != null;
                }
                for (ulong i = 0; i < clip.NumAudioPart && transaction.Result; i++)
                {
                    WIVSMAudioPart part = clip.GetAudioPart(i);
                    WIVSMTrack track = PasteTarget(dest, part.Parent, VSMTrackType.Audio);
                    WIVSMPart newPart = track?.DuplicatePart(GetAudioPartPosition(part, offset), part);
                    transaction.Result = newPart != null && App.EffectEngine.SetEffectBlock(newPart) != null;
                }
                for (ulong i = 0; i < clip.NumTrackVolume && transaction.Result; i++)
                {
                    WIVSMTrackVolume volume = clip.GetTrackVolume(i);
                    WIVSMTrack track = PasteTarget(dest, volume.Parent, null);
                    // Volumes and panpots accept any track type; their relative position is
                    // shifted by the same offset.
                    transaction.Result = track?.DuplicateVolume(new VSMRelTick((int)volume.RelPosition + offset), volume) != null;
                }
                for (ulong i = 0; i < clip.NumPanpot && transaction.Result; i++)
                {
                    WIVSMPanpot panpot = clip.GetPanpot(i);
                    WIVSMTrack track = PasteTarget(dest, panpot.Parent, null);
                    transaction.Result = track?.DuplicatePanpot(new VSMRelTick((int)panpot.RelPosition + offset), panpot) != null;
                }
            }
            DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelection);
        }

        /// <summary>
        /// 貼り付け先トラック：指定があればそれ、なければコピー元トラック（シーケンス内にあり、種類が合う場合）
        /// </summary>
        private WIVSMTrack PasteTarget(WIVSMTrack dest, WIVSMTrack source, VSMTrackType? type)
        {
            WIVSMTrack track = dest ?? source;
            // Tracks no longer in the sequence are rejected, so pasting after the source track was
            // deleted fails for its objects.
            if (track == null || !Sequence.HasTrack(track)) return null;
            if (type.HasValue && track.Type != type.Value) return null;
            return track;
        }

        /// <summary>
        /// メディアのクリップを選択トラック（なければ新規トラック）の再生位置へ貼り付ける
        /// </summary>
        public void PasteClipToTrack(Clip clip)
        {
            if (clip == null || Sequence == null) return;
            // Only the first selected track is passed on; with none selected, null is passed.
            WIVSMTrack track = Sequence.HasSelectedTrack ? Sequence.SelectedTracks[0] : null;
            Window?.xTrackEditorDiv?.xTrackView?.InsertClip(clip, track, Math.Max(0, SongPosition.Tick));
        }

        /// <summary>
        /// オーディオパートをTick差分だけ動かしたときの位置
        /// </summary>
        public VSMAbsTick GetAudioPartPosition(WIVSMAudioPart part, int diffTick)
        {
            return new VSMAbsTick(part.AbsPosition.Tick + diffTick);
        }

        #endregion

        #region 拍子・テンポ

        /// <summary>
        /// 指定小節ちょうどにある拍子
        /// </summary>
        public WIVSMTimeSig GetTimeSigFromPosBar(int bar)
        {
            // null when no signature sits exactly at that bar or no sequence is open.
            return Sequence?.TimeSigs.FirstOrDefault(t => t.PosBar == bar);
        }

        /// <summary>
        /// 指定小節より前にある最後の拍子
        /// </summary>
        public WIVSMTimeSig GetTimeSigBeforePosBar(int bar)
        {
            // Strictly before bar; sorted so that LastOrDefault picks the closest one.
            return Sequence?.TimeSigs.Where(t => t.PosBar < bar).OrderBy(t => t.PosBar).LastOrDefault();
        }

        /// <summary>
        /// 拍子の追加（パラメータは小節、なければ再生位置の小節）して編集を開始する
        /// </summary>
        public void AddTimeSig(object parameter)
        {
            if (Sequence == null) return;
            // Without an int parameter, the bar comes from the playhead, clamped at tick 0.
            int bar = parameter is int b ? b : Sequence.GetMostRecentBarFromTick(new VSMAbsTick(Math.Max(0, SongPosition.Tick)));
            WIVSMTimeSig timeSig = GetTimeSigFromPosBar(bar);
            // An existing signature at that bar is not duplicated; editing simply begins on it.
            if (timeSig == null)
            {
                WIVSMTimeSig before = GetTimeSigBeforePosBar(bar);
                using (var transaction = new Transaction(Sequence, true))
                {
                    // The new signature copies the value in force just before it, or the sequence
                    // default when none comes before.
                    timeSig = Sequence.InsertTimeSig(bar, before != null ? before.Value : Sequence.DefaultTimeSigValue);
                    transaction.Result = timeSig != null;
                }
            }
            if (timeSig != null)
            {
                DoUpdateView(this, UpdateViewTypeFlag.TimeSigBeginEdit, null, timeSig);
            }
        }

        /// <summary>
        /// テンポテキストの入力でグローバルテンポを変更する（例 "120.5" → 12050）
        /// </summary>
        public void ModifyTempoValue(string text)
        {
            if (Sequence == null) return;
            // Text that does not parse restores the shown value from the sequence and changes
            // nothing; double.TryParse follows the current culture.
            if (!double.TryParse(text, out double tempo))
            {
                GlobalTempoValue = Sequence.GlobalTempo.Value;
                return;
            }
            // The value is tempo × 100, rounded and clamped to the WIVSMTempo range.
            int value = Math.Max(WIVSMTempo.MinValue, Math.Min(WIVSMTempo.MaxValue, (int)Math.Round(tempo * 100)));
            // A transaction is opened only for a real change.
            if (value != Sequence.GlobalTempo.Value)
            {
                using (var transaction = new Transaction(Sequence, true))
                {
                    Sequence.GlobalTempo.Value = value;
                }
            }
            // Always read back, so the display shows the clamped value that was stored.
            GlobalTempoValue = Sequence.GlobalTempo.Value;
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TempoSectionInfos);
        }

        #endregion

        #region 録音

        public RecTrackInfo FindRecordingTrackInfo(WIVSMTrack track)
        {
            return Recorder?.Find(track);
        }

        /// <summary>
        /// 再生開始時、録音が有効な MIDI トラックがあれば MIDI キーボードからの録音を始める
        /// </summary>
        public void StartRealtimeRecorder()
        {
            // Does nothing when already recording, with no sequence, or when no MIDI track has
            // recording enabled.
            if (Recorder != null || Sequence == null) return;
            var tracks = Sequence.MidiTracks.Where(track => track.IsEnabledMidiRecording).ToList();
            if (tracks.Count == 0) return;
            // The start tick is clamped at 0. The recorder reads _recordingTick through the
            // delegate, so later SongPosition changes keep moving it.
            _recordingTick = Math.Max(0, SongPosition.Tick);
            Recorder = new RealtimeRecorder(_recordingTick, () => _recordingTick);
            foreach (var track in tracks) Recorder.BeginTrackRecording(track, _recordingTick);
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.RecordingStart);
        }

        /// <summary>
        /// 録音を終え、録音したノートを各トラックの新しいパートに書き込む
        /// </summary>
        public void ClearRealtimeRecorder()
        {
            // A call made after the recorder is gone returns here.
            if (Recorder == null) return;
            // The recorder is disposed and set to null before its track list is written out, so
            // IsRecording is already false while the parts are inserted.
            Recorder.Dispose();
            var infos = Recorder.TrackInfos;
            Recorder = null;
            using (var transaction = new Transaction(Sequence, true))
            {
                foreach (var info in infos)
                {
                    // A track that received no notes gets no part.
                    if (info.recordingPart != null && info.recordingPart.newNotes.Count > 0)
                    {
                        // The duration runs from the part start to the last recorded tick.
                        // Example: a start of 1920 and a stop at 5760 give 3840.
                        info.recordingPart.duration = _recordingTick - info.recordingPart.tick;
                        info.newParts.Add(info.recordingPart);
                    }
                    // Parts of zero or negative length are skipped.
                    foreach (var partInfo in info.newParts.Where(p => p.duration > 0))
                    {
                        var part = info.track.InsertPart(new VSMAbsTick(partInfo.tick), new VSMRelTick(partInfo.duration), "");
                        // A failed insert marks the transaction failed and skips this track's
                        // remaining parts; other tracks are still processed.
                        if (part == null) { transaction.Result = false; break; }
                        // 鉛筆で挿入したパートと同じく、前のパートの声（先頭なら既定の声）とその既定スタイルを付ける
                        part.VoiceBankID = part.Prev != null ? part.Prev.VoiceBankID : App.DatabaseManager.DefaultVoiceBank.CompID;
                        var voiceBank = App.DatabaseManager.GetVoiceBankByCompID(part.VoiceBankID);
                        part.StyleName = part.EffectManager.GetVoiceDefaultStyle(voiceBank).Name;
                        part.EffectManager.InsertVoiceDefaultStyleEffects(voiceBank);
                        string lyric = "", phoneme = "";
                        // Lyric and phoneme start empty and are filled in by the musical editor's
                        // view model when it is present.
                        Window?.xMusicalEditorDiv?._vm?.GetLyrics(part, out lyric, out phoneme);
                        // Notes earlier than the part start are dropped, and the rest are placed
                        // relative to it. Example: a note at 2400 in a part starting at 1920 goes
                        // in at 480.
                        foreach (var note in partInfo.newNotes.Where(n => n.tick >= partInfo.tick))
                        {
                            part.InsertNote(new VSMRelTick(note.tick - partInfo.tick), new VSMNoteEvent(note.length, note.noteNumber, 64), part.GetDefaultNoteExpression(), lyric, phoneme, true);
                        }
                    }
                }
            }
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.EndRecording);
        }

        /// <summary>
        /// 録音中の演奏位置。MIDI 入力のスレッドから読まれる
        /// </summary>
        private volatile int _recordingTick;

        #endregion
    }
}
