/*
 * Backs a piano-roll note editor. It converts pixels to ticks and back, runs a two-stage zoom, and
 * selects, copies, pastes and deletes notes and controller breakpoints. It also shifts lyrics,
 * applies attack and release effects, and maps rendered phoneme frames to notes. Most commands act
 * on the active part and track, which are read afresh from the main window's view model on each
 * access. A slider change stretches the canvas at once, and a 300 ms timer later commits it as the
 * draw zoom and raises redraw events. Model notifications arrive through handlers hooked up in
 * UpdateViewModelChanged and are relayed to views as UpdateViewEvent flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.Properties;
using Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv;
using MessageBox = System.Windows.MessageBox;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// MusicalEditor部のビューモデル
    /// </summary>
    public class MusicalEditorViewModel : EditorViewModelBase
    {
        #region フィールド（静的）

        /// <summary>
        /// WholeNote 基準Width
        /// </summary>
        private const double _wholeNoteBaseWidth = 100;

        /// <summary>
        /// 1音 基準Height
        /// </summary>
        private const double _keyBaseHeight = 30;

        /// <summary>
        /// 最大小節数
        /// </summary>
        private const int _measureCount = 999;

        /// <summary>
        /// コントロールパラメータ編集欄のスクロールバーの高さ
        /// </summary>
        private const double _scrollBarHeight = 19;

        /// <summary>
        /// コントロールパラメータ編集欄の最小の高さ
        /// </summary>
        public static GridLength MinControlParameterAreaHeight => new GridLength(_scrollBarHeight);

        #endregion

        #region 依存関係プロパティ

        /// <summary>
        /// SongEnd 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SongEndProperty = TrackEditorViewModel.SongEndProperty.AddOwner(typeof(MusicalEditorViewModel));

        /// <summary>
        /// SongWidth 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SongWidthProperty = DependencyProperty.Register(nameof(SongWidth), typeof(double), typeof(MusicalEditorViewModel));

        /// <summary>
        /// AllKeyHeight 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty AllKeyHeightProperty = DependencyProperty.Register(nameof(AllKeyHeight), typeof(double), typeof(MusicalEditorViewModel));

        #region グリッドのズーム

        /// <summary>
        /// SliderHorizontalZoom 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SliderHorizontalZoomProperty = DependencyProperty.Register(nameof(SliderHorizontalZoom), typeof(double), typeof(MusicalEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
        {
            // Runs on every horizontal slider change. The playhead's pixel position is taken while
            // the widths still reflect the old zoom. It becomes HorizontalZoomCenter only when it
            // lies inside the parameter viewer's visible range; otherwise the earlier center value
            // is left as it was.
            MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
            ZoomScrollViewer scrollViewer = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xParameterViewer;
            if (scrollViewer is not null)
            {
                double pos = viewModel.CalcTickToViewPosition((int)viewModel.SongPosition);
                if (scrollViewer.HorizontalOffset <= pos && pos <= scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth)
                {
                    viewModel.HorizontalZoomCenter = pos;
                }
            }
            // The canvas zoom is the ratio between the new slider value and the zoom the content
            // was last drawn at, so the existing drawing is stretched at once. For example,
            // content drawn at 1.0 and slid to 1.5 shows at canvas zoom 1.5 until the redraw timer
            // commits 1.5 as the draw zoom and the ratio returns to 1.
            viewModel.ViewCanvasHorizontalZoom = (double)e.NewValue / viewModel.ViewDrawHorizontalZoom;
            // Every width is rebuilt from the fixed base sizes rather than from its previous
            // value. At slider 2 a whole note is 100×2 = 200 px, a beat (100/4)×2 = 50 px, a
            // four-beat measure 200 px and the song 200×999 = 199800 px.
            viewModel.WholeNoteWidth = viewModel.WholeNoteBaseWidth * (double)e.NewValue;
            viewModel.BeatWidth = viewModel.BeatBaseWidth * (double)e.NewValue;
            viewModel.MeasureWidth = viewModel.BeatWidth * viewModel.BeatCount;
            viewModel.SongWidth = viewModel.MeasureWidth * viewModel.MeasureCount;
            // Each change restarts the 300 ms timer, so the real redraw happens only after the
            // slider has been still that long.
            viewModel.RestartZoomRedrawTimer();
        }));

        /// <summary>
        /// SliderVerticalZoom 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SliderVerticalZoomProperty = DependencyProperty.Register(nameof(SliderVerticalZoom), typeof(double), typeof(MusicalEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
        {
            MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
            // Only the derived heights use the value rounded to one decimal, away from zero (1.25
            // becomes 1.3). The stored slider value stays unrounded, and that is the value the
            // redraw timer later compares and copies into the draw zoom.
            double vZoom = Math.Round((double)e.NewValue, 1, MidpointRounding.AwayFromZero);
            viewModel.ViewCanvasVerticalZoom = vZoom / viewModel.ViewDrawVerticalZoom;
            // At a rounded vertical zoom of 1.5 a key row is 30×1.5 = 45 px, and the keyboard
            // height is that row height times MainViewModel.MaxKeyCount.
            viewModel.OneKeyHeight = viewModel.KeyBaseHeight * vZoom;
            viewModel.AllKeyHeight = viewModel.OneKeyHeight * MainViewModel.MaxKeyCount;
            viewModel.RestartZoomRedrawTimer();
        }));

        /// <summary>
        /// ViewCanvasHorizontalZoom 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty = DependencyProperty.Register(nameof(ViewCanvasHorizontalZoom), typeof(double), typeof(MusicalEditorViewModel));

        /// <summary>
        /// ViewCanvasVerticalZoom 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty = DependencyProperty.Register(nameof(ViewCanvasVerticalZoom), typeof(double), typeof(MusicalEditorViewModel));

        /// <summary>
        /// ViewDrawHorizontalZoom 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ViewDrawHorizontalZoomProperty = DependencyProperty.Register(nameof(ViewDrawHorizontalZoom), typeof(double), typeof(MusicalEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
        {
            // The redraw timer sets this to the slider value, so the recomputed canvas ratio
            // becomes slider/slider = 1. The freshly drawn content is then shown unscaled.
            MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
            viewModel.ViewCanvasHorizontalZoom = viewModel.SliderHorizontalZoom / (double)e.NewValue;

            // Any open lyric input field and phoneme text box are hidden whenever the draw zoom
            // changes. The phoneme box is reached only when a main window exists.
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            window?.xMusicalEditorDiv?.xPianorollView?.xLyricInputField?.Hide();
            if (window is null) return;
            window.xMusicalEditorDiv?.xPianorollView?.xPhonemeTextBox?.Hide();
        }));

        /// <summary>
        /// ViewDrawVerticalZoom 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ViewDrawVerticalZoomProperty = DependencyProperty.Register(nameof(ViewDrawVerticalZoom), typeof(double), typeof(MusicalEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
        {
            MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
            // Mirrors the horizontal case: committing the slider value as the draw zoom brings the
            // vertical canvas ratio back to 1.
            viewModel.ViewCanvasVerticalZoom = viewModel.SliderVerticalZoom / (double)e.NewValue;

            MainWindow window = Application.Current?.MainWindow as MainWindow;
            window?.xMusicalEditorDiv?.xPianorollView?.xLyricInputField?.Hide();
            if (window is null) return;
            window.xMusicalEditorDiv?.xPianorollView?.xPhonemeTextBox?.Hide();
        }));

        #endregion

        #region エディタ設定

        /// <summary>
        /// Quantize― 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty QuantizeProperty = DependencyProperty.Register(
            nameof(Quantize),
            typeof(QuantizeTypeEnum),
            typeof(MusicalEditorViewModel),
            new PropertyMetadata(QuantizeTypeEnum.Off, (d, e) =>
            {
                // Changing quantize only raises a Quantize view update. Snapping itself reads the
                // current value on demand through TickPerQuantize and WidthPerQuantize.
                MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
                viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.Quantize);
            }));

        /// <summary>
        /// LyricInputMode 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty LyricInputModeProperty = DependencyProperty.Register(
            nameof(LyricInputMode),
            typeof(LyricInputModeEnum),
            typeof(MusicalEditorViewModel),
            new PropertyMetadata(LyricInputModeEnum.Letter, (d, e) =>
            {
                // The mode value itself is not interpreted here; views learn of the change through
                // the LyricInputMode update flag.
                MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
                viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.LyricInputMode);
            }));

        /// <summary>
        /// EmotionMode 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty EmotionModeProperty = DependencyProperty.Register("EmotionMode", typeof(bool), typeof(MusicalEditorViewModel));

        /// <summary>
        /// AttackReleaseEffectMode 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty AttackReleaseEffectModeProperty = DependencyProperty.Register(nameof(AttackReleaseEffectMode), typeof(bool), typeof(MusicalEditorViewModel));

        /// <summary>
        /// AutoScrollMode 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty AutoScrollModeProperty = MainViewModel.AutoScrollModeProperty.AddOwner(typeof(MusicalEditorViewModel));

        /// <summary>
        /// IsRepeatPlayback 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty IsRepeatPlaybackProperty = MainViewModel.IsRepeatPlaybackProperty.AddOwner(typeof(MusicalEditorViewModel));

        #endregion

        #region 再生位置

        /// <summary>
        /// HorizontalDragScroll 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty = DependencyProperty.Register(nameof(HorizontalDragScroll), typeof(double), typeof(MusicalEditorViewModel));

        /// <summary>
        /// VerticalDragScroll 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty VerticalDragScrollProperty = DependencyProperty.Register(nameof(VerticalDragScroll), typeof(double), typeof(MusicalEditorViewModel));

        /// <summary>
        /// SongPosition 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(MusicalEditorViewModel));

        #endregion

        #region コントロールパラメータ

        /// <summary>
        /// 編集するコントロールパラメータ依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ControlParameterTypeProperty = DependencyProperty.Register(nameof(ControlParameterType), typeof(ControlParameterTypeEnum), typeof(MusicalEditorViewModel), new PropertyMetadata(ControlParameterTypeEnum.Velocity, (d, e) =>
        {
            MusicalEditorViewModel viewModel = (MusicalEditorViewModel)d;
            // The new parameter type is passed as the event's addition argument, with a null
            // observer argument.
            viewModel.UpdateViewEvent?.Invoke(viewModel, UpdateViewTypeFlag.DisplayControlParameter, null, e.NewValue);
        }));

        // Parameter制御高さ依存関係プロパティ
        /// <summary>
        /// ControlParameterAreaHeight 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ControlParameterAreaHeightProperty = DependencyProperty.Register(nameof(ControlParameterAreaHeight), typeof(GridLength), typeof(MusicalEditorViewModel), new PropertyMetadata(MinControlParameterAreaHeight, (d, e) =>
        {
            // Each new area height is written to the settings store. OpenParameterView reads this
            // saved value back when the area is reopened.
            GridLength newValue = (GridLength)e.NewValue;
            Settings.Default.Musical_ControlParameter_Height = newValue.Value;
        }));

        #endregion

        #endregion

        #region プロパティ

        /// <summary>
        /// アクティブトラック
        /// </summary>
        public WIVSMMidiTrack ActiveTrack => ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.ActiveTrack as WIVSMMidiTrack;
        
        /// <summary>
        /// アクティブパート
        /// </summary>
        public WIVSMMidiPart ActivePart => ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.ActivePart as WIVSMMidiPart;
        
        /// <summary>
        /// WholeNote基準Width
        /// </summary>
        public double WholeNoteBaseWidth => _wholeNoteBaseWidth;
        
        /// <summary>
        /// Beat基準Width
        /// </summary>
        public double BeatBaseWidth => _wholeNoteBaseWidth / SignatureDenominator;
        
        /// <summary>
        /// 1音 基準Height
        /// </summary>
        public double KeyBaseHeight => _keyBaseHeight;
        
        /// <summary>
        /// 1小節内 最大拍数
        /// </summary>
        public int BeatCount => SignatureNumerator;
        
        /// <summary>
        /// 最大小節数
        /// </summary>
        public int MeasureCount => _measureCount;
        
        /// <summary>
        /// 1音符の最短tick数
        /// </summary>
        public static int MinNoteTick => 8;// In our framework, one 64th note is 8 ticks.
        
        /// <summary>
        /// Beat Width
        /// </summary>
        public double BeatWidth { get; private set; }
        
        /// <summary>
        /// WholeNote Width
        /// </summary>
        public double WholeNoteWidth { get; private set; }
        
        /// <summary>
        /// 再生スクロール用
        /// </summary>
        public double WidthPerSecond => WholeNoteWidth / 4 * Tempo / 60;
        
        /// <summary>
        /// ノート編集用
        /// </summary>
        public double WidthPerTick => WholeNoteWidth / 1920;

        /// <summary>
        /// Measure Width
        /// </summary>
        public double MeasureWidth { get; private set; }
        
        /// <summary>
        /// ソング終了位置
        /// </summary>
        public VSMAbsTick SongEnd => (VSMAbsTick)GetValue(SongEndProperty);
        
        /// <summary>
        /// Song Width
        /// </summary>
        public double SongWidth
        {
            // The setter is private, so inside this class only the horizontal zoom callback writes
            // it, as MeasureWidth × 999. As a dependency property, bindings to it are refreshed on
            // each change.
            get => (double)GetValue(SongWidthProperty);
            private set => SetValue(SongWidthProperty, value);
        }
        
        /// <summary>
        /// 1音 Height
        /// </summary>
        public double OneKeyHeight { get; private set; }
        
        /// <summary>
        /// 黒鍵 Height
        /// </summary>
        public double BlackKeyHeigt => OneKeyHeight;
        
        /// <summary>
        /// 鍵盤列 All Height
        /// </summary>
        public double AllKeyHeight
        {
            // The setter is private, and only the vertical zoom callback writes it, as the row
            // height times the key count.
            get => (double)GetValue(AllKeyHeightProperty);
            private set => SetValue(AllKeyHeightProperty, value);
        }

        /// <summary>
        /// Parameter制御高さ←GridLengthで
        /// </summary>
        public GridLength ControlParameterAreaHeight
        {
            get => (GridLength)GetValue(ControlParameterAreaHeightProperty);
            set => SetValue(ControlParameterAreaHeightProperty, value);
        }

        #region グリッドのズーム
        
        /// <summary>
        /// Slider 水平 ズーム
        /// </summary>
        public double SliderHorizontalZoom
        {
            get => (double)GetValue(SliderHorizontalZoomProperty);
            set => SetValue(SliderHorizontalZoomProperty, value);
        }

        /// <summary>
        /// ズーム後中心地
        /// </summary>
        public double? HorizontalZoomCenter { get; set; }

        /// <summary>
        /// ズーム後スクロール
        /// </summary>
        public double HorizontalScrollAfterZoom { get; set;}

        /// <summary>
        /// Slider 垂直 ズーム
        /// </summary>
        public double SliderVerticalZoom
        {
            get => (double)GetValue(SliderVerticalZoomProperty);
            set => SetValue(SliderVerticalZoomProperty, value);
        }

        /// <summary>
        /// ズーム後の垂直中心地
        /// </summary>
        public double? VerticalZoomCenter { get; set; }

        /// <summary>
        /// ズーム後の垂直スクロール
        /// </summary>
        public double VerticalScrollAfterZoom { get; set;}

        /// <summary>
        /// 表示編集 水平 ズーム
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
            set => SetValue(ViewCanvasHorizontalZoomProperty, value);
        }
        
        /// <summary>
        /// 表示編集 垂直 ズーム
        /// </summary>
        public double ViewCanvasVerticalZoom
        {
            get => (double)GetValue(ViewCanvasVerticalZoomProperty);
            set => SetValue(ViewCanvasVerticalZoomProperty, value);
        }

        /// <summary>
        /// 表示描に 水平 ズーム
        /// </summary>
        public double ViewDrawHorizontalZoom
        {
            get => (double)GetValue(ViewDrawHorizontalZoomProperty);
            set => SetValue(ViewDrawHorizontalZoomProperty, value);
        }

        /// <summary>
        /// 表示編集 垂直 ズーム
        /// </summary>
        public double ViewDrawVerticalZoom
        {
            get => (double)GetValue(ViewDrawVerticalZoomProperty);
            set => SetValue(ViewDrawVerticalZoomProperty, value);
        }

        #endregion

        #region エディタ設定

        /// <summary>
        /// Quantizeの1音の幅
        /// </summary>
        public double WidthPerQuantize => Math.Max(WholeNoteWidth / Quantize.GetDenom(), 0.1);
        
        /// <summary>
        /// Quantizeの1音のtick数
        /// </summary>
        public int TickPerQuantize => Math.Max((int)(1920d / Quantize.GetDenom()), 1);
        
        /// <summary>
        /// 編集モード
        /// </summary>
        public EditorModeME EditorMode { get; set; } = new EditorModeME();
        
        /// <summary>
        /// Quantize
        /// </summary>
        public QuantizeTypeEnum Quantize
        {
            get => (QuantizeTypeEnum)GetValue(QuantizeProperty);
            set => SetValue(QuantizeProperty, value);
        }

        /// <summary>
        /// 歌詞入力様式
        /// </summary>
        public LyricInputModeEnum LyricInputMode
        {
            get => (LyricInputModeEnum)GetValue(LyricInputModeProperty);
            set => SetValue(LyricInputModeProperty, value);
        }
 
        /// <summary>
        /// AttackReleaseEffectモード
        /// </summary>
        public bool AttackReleaseEffectMode
        {
            get => (bool)GetValue(AttackReleaseEffectModeProperty);
            set => SetValue(AttackReleaseEffectModeProperty, value);
        }

        /// <summary>
        /// 自動スクロール様式
        /// </summary>
        public AutoScrollMode AutoScrollMode => (AutoScrollMode)GetValue(AutoScrollModeProperty);

        /// <summary>
        /// 繰り返し再生
        /// </summary>
        public bool IsRepeatPlayback
        {
            get => (bool)GetValue(IsRepeatPlaybackProperty);
            set => SetValue(IsRepeatPlaybackProperty, value);
        }

        /// <summary>
        /// 最後にフォーカスしたノート
        /// </summary>
        public WIVSMNote LastFocusedNote { get; set; }

        /// <summary>
        /// 一時的にQuantizeを無効にしているか
        /// </summary>
        public bool IsTemporaryQuantizeOff { get; set; }

        /// <summary>
        /// VoiceBの初期化中か
        /// </summary>
        public bool IsInitializeVoiceB { get; set; }

        #endregion

        #region 再生位置

        /// <summary>
        /// 水平ドラッグスクロール
        /// </summary>
        public double HorizontalDragScroll
        {
            set => SetValue(HorizontalDragScrollProperty, value);
        }

        /// <summary>
        /// 垂直ドラッグスクロール
        /// </summary>
        public double VerticalDragScroll
        {
            set => SetValue(VerticalDragScrollProperty, value);
        }

        /// <summary>
        /// 再生位置
        /// </summary>
        public VSMAbsTick SongPosition
        {
            get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }

        #endregion

        #region コントロールパラメータ

        /// <summary>
        /// 編集するコントロールパラメータ
        /// </summary>
        public ControlParameterTypeEnum ControlParameterType
        {
            get => (ControlParameterTypeEnum)GetValue(ControlParameterTypeProperty);
            set => SetValue(ControlParameterTypeProperty, value);
        }

        /// <summary>
        /// CPに実装する実際のコントロール高さ
        /// でも/19
        /// </summary>
        public double ParameterControlHeight
        {
            get
            {
                // The usable control height is the area height less the 19 px scrollbar, clamped
                // at 0. A 150 px area leaves 131 px, and an area at the 19 px minimum leaves 0.
                double adjust = ControlParameterAreaHeight.Value - _scrollBarHeight;
                return adjust < 0 ? 0 : adjust;
            }
        }

        #endregion
        
        #region privateプロパティ

        /// <summary>
        /// X軸のズームオフセット
        /// </summary>
        public double HorizontalZoomOffset { get; } = 0.4;

        /// <summary>
        /// Y軸のズームオフセット
        /// </summary>
        public double VerticalZoomOffset { get; } = 0.1;
        
        /// <summary>
        /// AutoQuantize無効時，旧Quantize保管用
        /// </summary>
        public QuantizeTypeEnum PrevQuantizeType { get; set; } = QuantizeTypeEnum.Off;

        /// <summary>
        /// 拍子の分母
        /// </summary>
        private int SignatureDenominator { get; } = 4;
        
        /// <summary>
        /// 拍子の分子
        /// </summary>
        private int SignatureNumerator { get; } = 4;

        /// <summary>
        /// テンポ
        /// </summary>
        private double Tempo { get; } = 120;

        #endregion

        #endregion

        #region インスタンス
        /// <summary>
        /// 現在開いているシーケンス
        /// </summary>
        public WIVSMSequence Sequence => (((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence);
        
        /// <summary>
        /// クリップボード
        /// </summary>
        public WIVSMClipboard Clipboard { get; private set; }

        /// <summary>
        /// アタック・リリース効果の管理
        /// </summary>
        public AttackReleaseEffectManager AttackReleaseEffectManager = new AttackReleaseEffectManager();

        #endregion

        #region リスト
        /// <summary>
        /// フォネーム継続時間情報
        /// </summary>
        public List<PhonemeDuration> PhonemeDurationList = new List<PhonemeDuration>();

        /// <summary>
        /// ノートとフォネームの対応
        /// </summary>
        public List<NotePhonemesCorrespondence> NotePhonemesCorrespondenceList = new List<NotePhonemesCorrespondence>();
        #endregion

        #region イベント
        /// <summary>
        /// レンダリング進行度イベント
        /// </summary>
        public event RendererObserverProgressEventHandler RendererProgressed;
        
        /// <summary>
        /// レンダリング完了イベント
        /// </summary>
        public event RendererObserverCompleteEventHandler RendererCompleted;

        /// <summary>
        /// 表示の更新
        /// </summary>
        public event UpdateViewEventHandler UpdateViewEvent;

        #endregion
        
        #region デリゲート
        /// <summary>
        /// UpdateViewModel
        /// </summary>
        public UpdateViewModelDelegate UpdateViewModel;
        #endregion

        #region 列挙型

        /// <summary>
        /// 音符の位置の種類
        /// </summary>
        private enum NotePositionKind
        {
            /// <summary>
            /// Result of CheckNotePositionKind. InsertNote stores "-" as the lyric only for
            /// BeforeEndSyllable, and uses the supplied lyric for the other kinds.
            /// </summary>
            Normal = 0,
            BeforeEndSyllable = 1,
            AfterEndSyllable = 2,
        }

        /// <summary>
        /// 歌詞の音節の種類
        /// </summary>
        private enum SyllableType
        {
            /// <summary>
            /// Classification of a single lyric by CheckNotePositionKind. A lyric that is exactly
            /// "-" is Melisma, any other lyric containing a hyphen is Syllable, and every remaining
            /// lyric is EndSyllable.
            /// </summary>
            Syllable = 0,
            EndSyllable = 1,
            Melisma = 2,
        }

        #endregion
        
        #region メソッド

        /// <summary>
        /// Created lazily on the first zoom change. Being a DispatcherTimer, its Tick handler runs
        /// on the dispatcher thread that created it, so it can set dependency properties directly.
        /// </summary>
        private DispatcherTimer _zoomRedrawTimer;

        /// <summary>
        /// ズーム操作が止まってから、そのズームで描き直す（それまではキャンバスを伸縮して表示する）
        /// </summary>
        private void RestartZoomRedrawTimer()
        {
            if (_zoomRedrawTimer == null)
            {
                _zoomRedrawTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                _zoomRedrawTimer.Tick += (s, e) =>
                {
                    // The timer fires once per restart because it stops itself first. If neither
                    // draw zoom differs from its slider value, nothing is redrawn; this is the
                    // case for the timer started by the constructor's own assignments.
                    _zoomRedrawTimer.Stop();
                    bool vertical = ViewDrawVerticalZoom != SliderVerticalZoom;
                    if (ViewDrawHorizontalZoom == SliderHorizontalZoom && !vertical) return;
                    // Both draw zooms are committed together, and their callbacks reset the canvas
                    // ratios to 1 before the events go out. HorizontalZoomed is raised whenever
                    // either axis changed, and VerticalZoomed is added only when the vertical
                    // value did.
                    ViewDrawHorizontalZoom = SliderHorizontalZoom;
                    ViewDrawVerticalZoom = SliderVerticalZoom;
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.HorizontalZoomed);
                    if (vertical) UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.VerticalZoomed);
                };
            }
            // Stop followed by Start restarts the countdown from zero, which debounces the redraw.
            // Five slider moves 100 ms apart produce a single redraw 300 ms after the last one.
            _zoomRedrawTimer.Stop();
            _zoomRedrawTimer.Start();
        }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MusicalEditorViewModel()
        {
            // Each chained assignment runs right to left, so the saved slider value is set first
            // and starts the redraw timer. The draw zoom is then set to the same saved value, and
            // its callback recomputes the canvas ratio as exactly 1. When the timer fires, it
            // finds the two values equal and redraws nothing.
            InitialHorizontalZoom = ViewDrawHorizontalZoom = SliderHorizontalZoom = Settings.Default.Musical_HorizontalZoom;
            InitialVerticalZoom = ViewDrawVerticalZoom = SliderVerticalZoom = Settings.Default.Musical_VerticalZoom;
        }
        #endregion

        /// <summary>
        /// UpdateViewModelの接続
        /// </summary>
        public void ConnectUpdateViewModel(MainViewModel vm)
        {
            // Stores the main view model's UpdateViewModel delegate and subscribes to its
            // UpdateViewModelEvent. That subscription is how observers, the clipboard and sequence
            // loads reach UpdateViewModelChanged, so none of them arrive before this call. A null
            // argument leaves everything unchanged.
            if (vm is null) return;
            UpdateViewModel = vm.UpdateViewModel;
            vm.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        /// <summary>
        /// ビューモデルの更新
        /// </summary>
        public void DoUpdateViewModel(UpdateViewModelKind kind, object addition = null)
        {
            // Invokes the delegate on the main window's current view model, not the copy stored by
            // ConnectUpdateViewModel. Nothing happens when there is no such view model or no
            // delegate.
            MainViewModel vm = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            vm?.UpdateViewModel?.Invoke(kind, addition);
        }

        /// <summary>
        /// ビューの更新
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Lets other classes raise UpdateViewEvent, since C# allows an event to be invoked
            // only from inside its declaring class.
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }
        
        /// <summary>
        /// パートの規定歌詞取得
        /// </summary>
        /// <param lyric="歌詞"></param>
        /// <param phoneme="原語"></param>
        public void GetLyrics(WIVSMMidiPart part, out string lyric, out string phoneme)
        {
            // Both outputs are empty strings when the part or its effect manager is missing.
            // Otherwise the language is resolved from the part's voice bank, and the effect
            // manager fills in the default lyric and phoneme for that language and its
            // abbreviation.
            bool returnValue = true;
            if (part?.EffectManager is null)
            {
                returnValue = false;
            }

            if (!returnValue)
            {
                lyric = string.Empty;
                phoneme = string.Empty;
                return;
            }

            var langID = GetLanguageID(part);
            var langAbbr = LanguageInfo.GetLanguageAbbreviation(langID);
            part.EffectManager.GetDefaultLyricsForNote(langID, langAbbr, out lyric, out phoneme);
        }
        /// <summary>
        /// 言語ID取得
        /// </summary>
        private VSMLanguageID GetLanguageID(WIVSMMidiPart part)
        {
            // Scans every voice bank for one whose CompID equals the part's VoiceBankID and
            // returns that bank's language. With no match the result is English, while a missing
            // part or database yields Unknown.
            if (part is null || App.DatabaseManager is null)
            {
                return VSMLanguageID.Unknown;
            }

            var voiceBankId = part.VoiceBankID;
            var langId = VSMLanguageID.English;
            for (ulong i = 0; i < App.DatabaseManager.NumVoiceBanks; i++)
            {
                var voiceBank = App.DatabaseManager.GetVoiceBankByIndex(i);
                if (voiceBankId == voiceBank.CompID)
                {
                    langId = (VSMLanguageID)voiceBank.LangID;
                    break;
                }
            }
            
            return langId;
        }
        
        /// <summary>
        /// 位置をTickに変換
        /// </summary>
        /// <param x="X座標"></param>
        /// <param notSnap="スナップするか"></param>
        public int CalcViewPositionToTick(double x, bool notSnap = false)
        {
            // Converts a pixel offset to ticks at 480 ticks per beat. Whole beats come from
            // integer division, and the in-beat pixel remainder is truncated to whole pixels
            // before scaling. At zoom 1 a beat is 25 px, so x = 60 gives beat 2 and remainder 10,
            // and the result is 960 + 10×480/25 = 960 + 192 = 1152.
            int beat = (int)(x / BeatWidth);
            int subTick = (int)((int)(x % BeatWidth) * 480 / BeatWidth);
            int tick = beat * 480 + subTick;
            // Snapping rounds down to the quantize grid. It is skipped when notSnap is set or when
            // the grid is 1 tick. With a 240-tick grid, 1152 has remainder 192 and becomes 960.
            if (!notSnap && TickPerQuantize != 1)
            {
                int remainder = tick % TickPerQuantize;
                if (remainder != 0)
                {
                    tick -= remainder;
                }
            }
            return tick;
        }
        /// <summary>
        /// Tickを位置に変換
        /// </summary>
        /// <param name="tick"></param>
        /// <returns></returns>
        public double CalcTickToViewPosition(int tick)
        {
            // WidthPerTick is WholeNoteWidth/1920, so a whole note spans 1920 ticks. At zoom 1
            // tick 960 maps to 50 px. The result is a fractional pixel value; the reverse
            // conversion truncates and may snap.
            return tick * WidthPerTick;
        }

        /// <summary>
        /// G2PA エンジン管理クラスの取得
        /// </summary>
        public G2PAManager GetG2PAManager(WIVSMMidiPart part)
        {
            // A new manager is created on every call. It is built for the language that GetLangID
            // finds for the part's voice bank (NUL when none matches) and for the application's
            // assembly directory. Callers in this class use it for ResetPhonemes and DeleteNote.
            if (part is null) return null;
            
            var g2pAManagerIf = new G2PAManagerIF();
            var g2pAManager = g2pAManagerIf.CreateManager(GetLangID(part.VoiceBankID), App.AssemblyDirPath);
            return g2pAManager;
        }

        /// <summary>
        /// 指定された座標への横方向のスクロール実施
        /// </summary>
        /// <param name="offset"></param>
        public void ScrollToHorizontalOffset(double offset)
        {
            (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xPianorollViewer?.ScrollToHorizontalOffset(offset);
        }

        /// <summary>
        /// 指定された座標への縦方向のスクロール実施
        /// </summary>
        /// <param name="offset"></param>
        public void ScrollToVerticalOffset(double offset)
        {
            (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xPianorollViewer?.ScrollToVerticalOffset(offset);
        }

        /// <summary>
        /// 縦横スクロールの更新
        /// </summary>
        public void UpdateViewport()
        {
            (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.UpdateViewport();
        }

        /// <summary>
        /// 指定パートの先頭位置にスクロールする
        /// </summary>
        /// <param name="targetPart"></param>
        public void ScrollToPartHead(WIVSMPart targetPart)
        {
            // Only MIDI parts are scrolled to. Horizontally the part start is placed 30 px (the
            // key height constant) in from the left edge. Vertically the offset is set to 60 key
            // rows at the current row height, which is 1800 px at zoom 1.
            if (targetPart is null) return;
            // トラック直下にあるパートでない場合（理論上は無いはずだが念のため）は何もしない
            if (targetPart.Type != VSMPartType.Midi) return;

            if (targetPart is not WIVSMMidiPart midiPart) return;
            ScrollToHorizontalOffset(CalcTickToViewPosition(midiPart.AbsPosition.Tick) - _keyBaseHeight);
            ScrollToVerticalOffset(OneKeyHeight * 60);
        }

        /// <summary>
        /// アクティブパートの切り替え
        /// </summary>
        public void ChangeActivePart(WIVSMMidiPart part)
        {
            // Makes the part the only selected part in its parent track, which is wrapped in a new
            // WIVSMMidiTrack. A Part selection update is raised before ActivePart is assigned, so
            // that update fires while the previous part is still active.
            if (part is null) return;

            var wpMidiTrack = new WIVSMMidiTrack((WIVSMTrack)part.Parent);
            if (wpMidiTrack is null) return;

            MainViewModel vm = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            if (vm is null) return;

            // 一度、最初からすべてのパートを選択解除しておく
            wpMidiTrack.SetSelectedAllParts(false, null);
            part.IsSelected = true;

            vm.UpdateViewModel?.Invoke(UpdateViewModelKind.Selection, UpdateEventType.Part);
            vm.ActivePart = part;
        }

        /// <summary>
        /// パートボックス上でのアクティブパート切り替え
        /// </summary>
        /// <param name="pt"></param>
        public void ChangeActivePart(Point pt)
        {
            // Hit-tests the click's x position against the active track's MIDI parts and activates
            // the first hit. Without an active part, the test is in ticks against
            // AbsBegin..AbsEnd, both ends included. With one, it runs only when the click falls
            // outside the active part, and it compares pixel ranges built from AbsPosition and
            // Duration.
            if (ActiveTrack is null) return;
            if (ActivePart is null)
            {
                var posTick = CalcViewPositionToTick(pt.X, true);
                foreach (var b in ActiveTrack.Parts)
                {
                    var part = b as WIVSMMidiPart;
                    if (part is not null && b.AbsBegin.Tick <= posTick && posTick <= b.AbsEnd.Tick)
                    {
                        ChangeActivePart(part);
                        break;
                    }
                }
            }
            else
            {
                var activePartBegin = CalcTickToViewPosition(ActivePart.AbsPosition.Tick);
                var activePartEnd = activePartBegin + CalcTickToViewPosition(ActivePart.Duration.Tick);
                if (pt.X < activePartBegin || activePartEnd < pt.X)
                {
                    foreach (var b in ActiveTrack.Parts)
                    {
                        var part = b as WIVSMMidiPart;
                        // A non-MIDI entry gives a null part, and the ?? true skips it along with
                        // the active part itself.
                        if (part?.Equals(ActivePart) ?? true) continue;
                        var partBegin = CalcTickToViewPosition(part.AbsPosition.Tick);
                        var partEnd = partBegin + CalcTickToViewPosition(part.Duration.Tick);
                        if (partBegin <= pt.X && pt.X <= partEnd)
                        {
                            ChangeActivePart(part);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ノートが選択されているか
        /// </summary>
        public bool HasSelectedNote()
        {
            if (ActivePart is null) return false;
            if (ActivePart.NumNotes == 0) return false;

            // Notes form a linked list from index 0 through Next, and the walk stops at the first
            // selected note.
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected) return true;
                curNote = curNote.Next;
            }
            return false;
        }

        /// <summary>
        /// 連続したノートが選択されているか
        /// </summary>
        public bool HasStraightSelectedNote()
        {
            if (ActivePart is null) return false;
            if (ActivePart.NumNotes == 0) return false;

            // The walk over notes in order has three states: before the first selected note,
            // inside the selected run, and after it. A selected note found after the run has ended
            // means the selection is split. With x for selected and - for unselected, -xx- is
            // true, x-x is false, and no selection at all is false.
            bool headSelected = false;
            bool isStraight = false;
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (!headSelected)
                {
                    if (curNote.IsSelected)
                    {
                        headSelected = true;
                        isStraight = true;
                    }
                }
                else if (headSelected && isStraight)
                {
                    if (!curNote.IsSelected)
                    {
                        isStraight = false;
                    }
                }
                else
                {
                    if (curNote.IsSelected)
                    {
                        return false;
                    }
                }

                curNote = curNote.Next;
            }

            if (!headSelected) return false;

            return true;
        }

        /// <summary>
        /// バーコントロールが選択されているか
        /// </summary>
        public bool HasSelectedBarParameter()
        {
            if (ActivePart is null) return false;

            // The answer comes from the parameter view's bar controls. It is false when the
            // window, the view or its result is unavailable.
            var hasSelected = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xParameterView?.HasSelectedBarParameter();
            if (hasSelected is null) return false;

            return (bool)hasSelected;
        }
        /// <summary>
        /// 全ブレークポイントの選択確認
        /// </summary>
        public bool HasSelectedBreakPoint()
        {
            if (ActivePart is null) return false;

            // Velocity and Mouth are skipped here; SelectAllControlParameter handles those as bar
            // controls. Every other type is scanned through the part's controllers of that type,
            // and the scan of a type stops at a null entry.
            foreach (ControlParameterTypeEnum type in Enum.GetValues(typeof(ControlParameterTypeEnum)))
            {
                switch (type)
                {
                    case ControlParameterTypeEnum.Velocity:
                    case ControlParameterTypeEnum.Mouth:
                        continue;
                    default:
                        VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(type);
                        ulong numController = ActivePart.GetNumController(cType);
                        for (ulong i = 0; i < numController; ++i)
                        {
                            WIVSMMidiController c = ActivePart.GetController(cType, i);
                            if (c is null) break;
                            if (c.Selected) return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// 選択範囲内の編集項目を削除
        /// </summary>
        public bool RemoveSelectedParameter()
        {
            // Deletes selected notes, resets selected bar values and deletes selected breakpoints,
            // in that order. It returns false at the first failed step, and steps already done are
            // not undone here.
            if (ActivePart is null)
                return false;

            // ノートを削除
            if (HasSelectedNote())
            {
                var g2pa = GetG2PAManager(ActivePart);
                // Notes are walked from the last index down, so deleting one never shifts the
                // index of a note still to be visited. Each deletion goes through the G2PA manager
                // rather than through the part.
                for (ulong i = ActivePart.NumNotes; 0 < i; i--)
                {
                    var note = ActivePart.GetNote(i - 1);
                    if (note?.IsSelected == true)
                    {
                        if (!RemoveNote(ActivePart, g2pa, note)) return false;
                    }
                }
            }
            
            // バーメーター情報を削除
            if (HasSelectedBarParameter())
            {
                // Selected bars are not removed; the parameter view returns them to their default
                // values. A failure or a missing view ends the method with false.
                if ((Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xParameterView?.SetDefaultBarParameter() != true) return false;
            }

            // ブレークポイントを削除
            if (HasSelectedBreakPoint())
            {
                foreach (ControlParameterTypeEnum type in Enum.GetValues(typeof(ControlParameterTypeEnum)))
                {
                    switch (type)
                    {
                        case ControlParameterTypeEnum.Velocity:
                        case ControlParameterTypeEnum.Mouth:
                            continue;
                        default:
                            VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(type);
                            // Controllers are also removed from the highest index down, so
                            // removals do not shift the indices that remain to be checked.
                            for (ulong i = ActivePart.GetNumController(cType); 0 < i; i--)
                            {
                                var c = ActivePart.GetController(cType, i - 1);
                                if (c?.Selected == true)
                                {
                                    if (!ActivePart.RemoveController(c)) return false;
                                }
                            }
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 選択範囲内の編集項目をコピー
        /// </summary>
        public bool CopySelectedParameter(WIVSMClipboard clipboard)
        {
            // Pushes selected notes in part order, then the selected breakpoints of each non-bar
            // type, onto the given clipboard. It returns false as soon as a push returns null.
            // Velocity and Mouth bar values are not copied.
            if (ActivePart is null) return false;

            // ノートをコピー
            if (HasSelectedNote())
            {
                for (var note = ActivePart.GetNote(0); note is not null; note = note.Next)
                {
                    if (note.IsSelected && clipboard.PushNote(note) is null) return false;
                }
            }

            // ブレークポイントをコピー
            if (HasSelectedBreakPoint())
            {
                foreach (ControlParameterTypeEnum type in Enum.GetValues(typeof(ControlParameterTypeEnum)))
                {
                    switch (type)
                    {
                        case ControlParameterTypeEnum.Velocity:
                        case ControlParameterTypeEnum.Mouth:
                            continue;
                        default:
                            VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(type);
                            ulong numController = ActivePart.GetNumController(cType);
                            for (ulong i = 0; i < numController; ++i)
                            {
                                WIVSMMidiController c = ActivePart.GetController(cType, i);
                                if (c.Selected)
                                {
                                    if (clipboard.PushMidiPartController(cType, c) == null) return false;
                                }
                            }
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 連続したノートの取得
        /// </summary>
        public void GetStraightSelectedNote(ref List<WIVSMNote> notes)
        {
            // Uses the same three-state walk as HasStraightSelectedNote but collects the run.
            // Notes are appended to the caller's list without clearing it first. If a second
            // selected run appears, the list is cleared and the method returns, so the caller gets
            // either one contiguous run or an empty list.
            if (ActivePart is null) return;
            if (ActivePart.NumNotes == 0) return;

            bool headSelected = false;
            bool isStraight = false;
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (!headSelected)
                {
                    if (curNote.IsSelected)
                    {
                        headSelected = true;
                        isStraight = true;
                        notes.Add(curNote);
                    }
                }
                else if (headSelected && isStraight)
                {
                    if (curNote.IsSelected)
                    {
                        notes.Add(curNote);
                    }
                    else
                    {
                        isStraight = false;
                    }
                }
                else
                {
                    if (curNote.IsSelected)
                    {
                        notes.Clear();
                        return;
                    }
                }

                curNote = curNote.Next;
            }
        }

        /// <summary>
        /// エディタ上の全てのノート，ベロシティ・ブレークポイントを選択する．
        /// </summary>
        public void SelectAll()
        {
            // Selects every note and then every controller type, including the Velocity and Mouth
            // bars.
            SelectAllNotes(true);

            SelectAllControlParameters(true);
        }

        /// <summary>
        /// ノートを一括選択／解除
        /// </summary>
        public void SelectAllNotes(bool status)
        {
            if (ActivePart is null) return;
            if (ActivePart.NumNotes == 0) return;

            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected != status) curNote.IsSelected = status;
                curNote = curNote.Next;
            }
        }

        /// <summary>
        /// すべてのコントロールパラメータを選択する
        /// </summary>
        public void SelectAllControlParameters(bool status)
        {
            // Visits every ControlParameterTypeEnum value. SelectAllControlParameter decides
            // whether each type is a bar control or a model controller.
            foreach (ControlParameterTypeEnum type in Enum.GetValues(typeof(ControlParameterTypeEnum)))
            {
                SelectAllControlParameter(type, status);
            }
        }

        /// <summary>
        /// 指定したコントロールパラメータを選択する
        /// </summary>
        public void SelectAllControlParameter(ControlParameterTypeEnum type, bool status)
        {
            if (ActivePart is null) return;

            // VelocityとMouthの特別処理
            if (type == ControlParameterTypeEnum.Velocity || type == ControlParameterTypeEnum.Mouth)
            {
                // Velocity and Mouth are selected through the UIBar controls on the breakpoint
                // canvas of the first parameter control, not through part controllers. Canvas
                // children that are not UIBar are ignored.
                var window = Application.Current?.MainWindow as MainWindow;
                if (window is null) return;
                var bars = window.xMusicalEditorDiv.xParameterView.xParameterControl1.xCanvasBreakPoint.VirtualChildren;
                foreach (UIControl bar in bars)
                {
                    var b = bar as UIBar;
                    if (b is not null && b.IsSelected != status)
                    {
                        b.IsSelected = status;
                    }
                }
            }
            else
            {
                // Other types map to controller lists on the active part. Only entries whose flag
                // differs from status are written.
                VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(type);
                ulong numController = ActivePart.GetNumController(cType);
                for (ulong i = 0; i < numController; ++i)
                {
                    var c = ActivePart.GetController(cType, i);
                    if (c.Selected != status)
                    {
                        c.Selected = status;
                    }
                }
            }
        }

        /// <summary>
        /// 挿入範囲歌詞の抽出
        /// </summary>
        public string ExtractInsertLyricsString()
        {
            // Joins the lyrics of selected notes in part order with single spaces, but only when
            // more than one note is selected. Lyrics la and li give "la li", while a single
            // selection gives an empty string. A space is added only after a non-empty result, so
            // leading empty lyrics add no separator.
            if (ActivePart is null) return string.Empty;
            if (ActivePart.NumNotes == 0) return string.Empty;

            var lyric = string.Empty;
            int numSelectedNotes = 0;
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected)
                {
                    if (!String.IsNullOrEmpty(lyric)) lyric += " ";
                    lyric += curNote.Lyric;
                    numSelectedNotes++;
                }
                curNote = curNote.Next;
            }

            if (1 < numSelectedNotes)
            {
                return lyric;
            }
            return string.Empty;
        }

        /// <summary>
        /// 先頭の選択ノートを取得する
        /// </summary>
        public WIVSMNote GetHeadSelectedNote()
        {
            if (ActivePart is null) return null;
            if (ActivePart.NumNotes == 0) return null;

            // The walk goes forward from index 0, and the first selected note found is the head.
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected) return curNote;
                curNote = curNote.Next;
            }
            return null;
        }
        /// <summary>
        /// 末尾の選択ノートを取得する
        /// </summary>
        public WIVSMNote GetTailSelectedNote()
        {
            if (ActivePart is null) return null;
            if (ActivePart.NumNotes == 0) return null;

            // The walk starts from the last index and follows Prev, so the first selected note met
            // is the tail.
            var curNote = ActivePart.GetNote(ActivePart.NumNotes - 1);
            while (curNote is not null)
            {
                if (curNote.IsSelected) return curNote;
                curNote = curNote.Prev;
            }
            return null;
        }

        /// <summary>
        /// 選択ノートのリストを取得する
        /// </summary>
        public List<WIVSMNote> GetSelectedNotes()
        {
            // An empty list is returned, never null, when there is no active part or no note.
            List<WIVSMNote> result = new List<WIVSMNote>();
            if (ActivePart is null) return result;
            if (ActivePart.NumNotes == 0) return result;

            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected) result.Add(curNote);
                curNote = curNote.Next;
            }

            return result;
        }
        
        /// <summary>
        /// 選択されたノートの数を取得する
        /// </summary>
        public int GetNumSelectedNote()
        {
            if (ActivePart is null) return 0;
            if (ActivePart.NumNotes == 0) return 0;

            int numSelected = 0;
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected) numSelected++;
                curNote = curNote.Next;
            }
            return numSelected;
        }

        /// <summary>
        /// 全ノートが選択されているか
        /// </summary>
        public bool IsSelectedAllNotes()
        {
            // An empty part counts as not all-selected, so the result is false there rather than
            // vacuously true.
            if (ActivePart is null) return false;
            if (ActivePart.NumNotes == 0) return false;

            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (!curNote.IsSelected) return false;
                curNote = curNote.Next;
            }
            return true;
        }

        /// <summary>
        /// 指定ノートより前後の選択をクリアする
        /// </summary>
        public void DeselectOutOfStraightSelection(WIVSMNote targetNote)
        {
            // Keeps only the selected run that touches targetNote. Walking outward in each
            // direction, the first unselected neighbour turns deselection on, and every note
            // beyond it is deselected. For x x T - x, where T is the target, only the last x is
            // cleared. The target's own flag is not changed.
            if (targetNote is null) return;
            bool disableSelection = false;
            var curNote = targetNote.Next;
            while (curNote is not null)
            {
                if (!disableSelection)
                {
                    if (!curNote.IsSelected) disableSelection = true;
                }
                if (disableSelection)
                {
                    curNote.IsSelected = false;
                }
                curNote = curNote.Next;
            }

            disableSelection = false;
            curNote = targetNote.Prev;
            while (curNote is not null)
            {
                if (!disableSelection)
                {
                    if (!curNote.IsSelected) disableSelection = true;
                }
                if (disableSelection)
                {
                    curNote.IsSelected = false;
                }
                curNote = curNote.Prev;
            }
        }

        /// <summary>
        /// パート新規生成などの場面で対象となるパートを取得する
        /// </summary>
        public WIVSMMidiPart DeterminePartForCreatingNote(int posTick, bool createNewPart = true)
        {
            // Picks the part that should receive a note at posTick. It returns null when there is
            // no active track or sequence.
            var activeTrack = ActiveTrack;
            if (activeTrack is null || Sequence is null) return null;

            // ノート削除によってパートが分割されてしまったことをで意図せずにノート入力がスキップされる現象を回避
            // ・選択中のパートの直前は選択中のパート末尾に合流
            // ・選択中のパートの直後は選択中のパート先頭に合流
            var rule = CreateNoteRule.ExtendNearbyPart;
            
            // Parts are visited in index order. A part ending at or before posTick becomes the
            // previous candidate, so a part ending exactly at posTick counts as previous, not as
            // containing it. The first part reaching past posTick decides the result: either it
            // contains posTick or it starts after it.
            WIVSMMidiPart curPart = null;
            WIVSMMidiPart prevPart = null;
            for (ulong i = 0; i < activeTrack.NumParts; i++)
            {
                WIVSMMidiPart part = activeTrack.GetPart(i);

                // パート末尾が挿入位置以前にあるパートは直前のパートとして保持する
                if (part.AbsEnd.Tick <= posTick)
                {
                    prevPart = part;
                    continue;
                }

                // 親パートを含む場合
                if (part.AbsPosition.Tick <= posTick && posTick <= part.AbsEnd.Tick)
                {
                    curPart = part;
                    break;
                }
                
                // 挿入位置がパートの手前にある場合
                else if (posTick < part.AbsPosition.Tick)
                {
                    switch (rule)
                    {
                        case CreateNoteRule.NotCreate:
                            // なにもしない
                            break;
                        case CreateNoteRule.ExtendPreviousPart:
                            // 直前のパートがあれば引き伸ばす 戦略のひとつ
                            if (prevPart is not null) curPart = prevPart;
                            break;
                        case CreateNoteRule.ExtendNearbyPart:
                            // 一番近いパート間に挿入する 戦略のひとつ
                            if (prevPart is not null)
                            {
                                // Distances are in ticks, from the previous part's end and to the
                                // next part's start, and ties go to the next part. With a previous
                                // part ending at 1920, a next part starting at 3840 and posTick
                                // 2400, the distances are 480 against 1440, so the previous part
                                // is chosen.
                                int diffFromPrev = posTick - prevPart.AbsEnd.Tick;
                                int diffFromNext = part.AbsPosition.Tick - posTick;
                                if (diffFromPrev < diffFromNext)
                                {
                                    curPart = prevPart;
                                }
                                else
                                {
                                    curPart = part;
                                }
                                break;
                            }
                            curPart = part;
                            break;
                    }
                    break;
                }
            }

            // ノート作成ルールに従った
            if (curPart is null)
            {
                // With the rule set to ExtendNearbyPart, curPart is null here only when no part
                // reaches past posTick, and the last part ending before posTick is used instead. A
                // new part is therefore created only for a track without parts.
                switch (rule)
                {
                    case CreateNoteRule.NotCreate:
                        return null;
                    case CreateNoteRule.ExtendNearbyPart:
                    case CreateNoteRule.ExtendPreviousPart:
                        if (prevPart is not null) curPart = prevPart;
                        break;
                }
            }

            // 挿入位置にパートする対象が無かった場合は新規生成
            if (curPart is null && createNewPart)
            {
                // The new part runs from posTick to the start of the bar after the one that holds
                // posTick + TickPerQuantize − 1. In 4/4 with bars every 1920 ticks and a 240-tick
                // grid, posTick 2000 looks up tick 2239 in the bar starting at 1920. The part then
                // ends at 3840 and lasts 1840 ticks.
                int insertNotePosTick = posTick;

                // パートは1小節ピッタリの長さにする
                var bar = Sequence.GetSequenceTimeFromTick(new VSMAbsTick(posTick + TickPerQuantize - 1));
                int partDur = Sequence.GetTickFromBar(bar.Bar + 1).Tick - insertNotePosTick;

                // パートを挿入する
                curPart = activeTrack.InsertPart(new VSMAbsTick(insertNotePosTick), new VSMRelTick(partDur), string.Empty);
                if (curPart is not null)
                {
                    // The new part inherits the voice bank of the part before it, or takes the
                    // database default. It then gets that bank's default style name and style
                    // effects, and is selected with a Part selection update.
                    curPart.VoiceBankID = curPart.Prev is not null ? curPart.Prev.VoiceBankID : App.DatabaseManager.DefaultVoiceBank.CompID;
                    var voiceBank = App.DatabaseManager.GetVoiceBankByCompID(curPart.VoiceBankID);
                    var voiceStyle = curPart.EffectManager.GetVoiceDefaultStyle(voiceBank);
                    curPart.StyleName = voiceStyle.Name;
                    curPart.EffectManager.InsertVoiceDefaultStyleEffects(voiceBank);
                    curPart.IsSelected = true;

                    DoUpdateViewModel(UpdateViewModelKind.Selection, UpdateEventType.Part);
                }
            }

            return curPart;
        }
        
        /// <summary>
        /// ノート挿入の準備
        /// 必要ならパートを引き伸ばす，ノートの長さを調整する，ノートを回避する場所に移動する．
        /// </summary>
        public bool PrepareNoteInsert(WIVSMMidiPart part, ref int notePosTick, int duration, bool isMove = false)
        {
            // Moves notePosTick past any existing note starting within ±AutoNormalizeMsec of it,
            // then grows the part so the note fits. The window is built in milliseconds and
            // converted to ticks relative to the part start, so it follows the sequence's tempo.
            // When isMove is set, selected notes are not treated as obstacles.
            if (Sequence is null) return false;

            if (0 < part.NumNotes)
            {
                int partPosTick = part.AbsPosition.Tick;
                var curSec = Sequence.GetMillisecFromTick(VSMAbsTick.Zero, new VSMAbsTick(notePosTick));
                int curNotePosMin = Sequence.GetTickFromMillisec(VSMAbsTick.Zero, curSec - WIVSMSequence.AutoNormalizeMsec) - partPosTick;
                int curNotePosMax = Sequence.GetTickFromMillisec(VSMAbsTick.Zero, curSec + WIVSMSequence.AutoNormalizeMsec) - partPosTick;
                var curNote = part.GetNote(0);
                while (curNote is not null)
                {
                    if (isMove && curNote.IsSelected)
                    {
                        curNote = curNote.Next;
                        continue;
                    }
                    //ノートが挿入位置の範囲より後ろにあれば終わり
                    if (curNotePosMax <= curNote.RelPosition.Tick)
                    {
                        break;
                    }
                    //ノートが挿入位置の範囲内にあれば、そのノートの後ろへ挿入位置をずらす
                    if (curNotePosMin < curNote.RelPosition.Tick)
                    {
                        // A note starting inside the window pushes the insertion point to that
                        // note's start plus AutoNormalizeMsec, and the window end moves forward
                        // with it. Because the loop continues, a chain of closely spaced notes can
                        // push the point past several of them. The window's lower bound is not
                        // recomputed.
                        double prevStart = Sequence.GetMillisecFromTick(VSMAbsTick.Zero, new VSMAbsTick(curNote.AbsPosition.Tick)) + WIVSMSequence.AutoNormalizeMsec;
                        notePosTick = Sequence.GetTickFromMillisec(VSMAbsTick.Zero, prevStart);
                        curNotePosMax = Sequence.GetTickFromMillisec(VSMAbsTick.Zero, prevStart + WIVSMSequence.AutoNormalizeMsec) - partPosTick;
                    }
                    curNote = curNote.Next;
                }
            }
            //パートの先頭より手前に挿入位置がかかっていた場合、パートをリサイズする（かならず成功するはずだが、一応リターン値を確認）
            if (notePosTick < part.AbsPosition.Tick)
            {
                // A left resize moves the part start back to the note. The right extension sets
                // the part end to the bar boundary after the note's last tick. With a part at 0
                // ending at 1920 and a note at 1800 lasting 480, tick 2279 lies in the 4/4 bar
                // starting at 1920, so the part becomes 3840 ticks long.
                if (part.ResizeLeft(new VSMAbsTick(notePosTick)) == false) return false;
            }
            //パートの終端より先にノート末尾がかかっていた場合、ノート末尾を含む小節までパートを伸ばす（かならず成功するはずだが、一応リターン値を確認）
            if (part.AbsEnd.Tick < notePosTick + duration)
            {
                var bar = Sequence.GetSequenceTimeFromTick(new VSMAbsTick(notePosTick + duration - 1));
                var absPos = Sequence.GetTickFromBar(bar.Bar + 1);
                if (part.SetDuration(new VSMRelTick(absPos.Tick - part.AbsPosition.Tick)) == false) return false;
            }

            return true;
        }
        
        /// <summary>
        /// ノートを挿入する
        /// </summary>
        public WIVSMNote InsertNote(WIVSMMidiPart targetPart, G2PAManager g2pa, VSMRelTick relPosition, VSMNoteEvent noteEvent, VSMNoteExpression noteExpression, string lyric, string phonemes, bool isValidPhonemes)
        {
            // Chooses the stored lyric from the neighbours. When the insertion point follows a
            // lyric of the Syllable kind (a hyphen with other text), the new note gets "-";
            // otherwise the given lyric is used. Phonemes for the whole part are then regenerated.
            // If that fails, null is returned even though the note was already inserted.
            if (g2pa is null || lyric is null || phonemes is null) return null;

            var prevLyric = string.Empty;
            switch (CheckNotePositionKind(targetPart, targetPart.AbsPosition.Tick + relPosition.Tick))
            {
                case NotePositionKind.Normal:
                case NotePositionKind.AfterEndSyllable:
                    prevLyric = lyric;
                    break;
                case NotePositionKind.BeforeEndSyllable:
                    prevLyric = @"-";
                    break;
            }

            var note = targetPart.InsertNote(relPosition, noteEvent, noteExpression, prevLyric, phonemes, isValidPhonemes);

            if (g2pa.ResetPhonemes((IntPtr)targetPart) == false) return null;

            return note;
        }
        
        /// <summary>
        /// ノートを挿入する（原語のリセットはしない）
        /// </summary>
        public WIVSMNote InsertNote(WIVSMMidiPart targetPart, VSMRelTick relPosition, VSMNoteEvent noteEvent, VSMNoteExpression noteExpression, string lyric, string phonemes, bool isValidPhonemes)
        {
            // Uses the same lyric choice as the other overload, but leaves regenerating the part's
            // phonemes to the caller.
            if (lyric is null || phonemes is null) return null;

            var prevLyric = string.Empty;
            switch (CheckNotePositionKind(targetPart, targetPart.AbsPosition.Tick + relPosition.Tick))
            {
                case NotePositionKind.Normal:
                case NotePositionKind.AfterEndSyllable:
                    prevLyric = lyric;
                    break;
                case NotePositionKind.BeforeEndSyllable:
                    prevLyric = @"-";
                    break;
            }

            return targetPart.InsertNote(relPosition, noteEvent, noteExpression, prevLyric, phonemes, isValidPhonemes);
        }

        /// <summary>
        /// ノートを複製する
        /// </summary>
        public WIVSMNote DuplicateNote(WIVSMMidiPart targetPart, VSMRelTick relPosition, WIVSMNote targetNote)
        {
            if (targetPart is null || targetNote is null) return null;

            var newNote = targetPart.DuplicateNote(relPosition, targetNote);
            return newNote;
        }
        
        /// <summary>
        /// ノートを削除する
        /// </summary>
        private bool RemoveNote(WIVSMMidiPart targetPart, G2PAManager g2pa, WIVSMNote note)
        {
            // Deletion goes through the G2PA manager, which receives the note converted to IntPtr.
            // The part argument is only checked for null.
            if (targetPart is null || g2pa is null || note is null) return false;

            return g2pa.DeleteNote((IntPtr)note);
        }
        
        /// <summary>
        /// ノートを移動
        /// </summary>
        public bool MoveNote(WIVSMMidiPart targetPart, VSMRelTick relPosition, WIVSMNote note)
        {
            if (targetPart is null || note is null) return false;

            return targetPart.MoveNote(relPosition, note);
        }

        /// <summary>
        /// 歌詞のリセット
        /// </summary>
        public void ResetLyrics()
        {
            // Sets every selected note's lyric to the part's default lyric in one transaction,
            // clearing phoneme protection first. The phoneme reset runs, and its outcome becomes
            // the transaction result, only when at least one note changed. The default phoneme
            // returned by GetLyrics is not used.
            var activePart = ActivePart;
            if (activePart is null || activePart.NumNotes == 0) return;
            if (GetG2PAManager(activePart) is G2PAManager g2pa)
            {
                // パートの規定歌詞を取得する
                GetLyrics(activePart, out var lyrics, out var phoneme);
        
                using (var ts = new Transaction(Sequence, true))
                {
                    // ノートの歌詞を規定歌詞に変更する
                    bool succeeded = false;
                    var curNote = activePart.GetNote(0);
                    while (curNote is not null)
                    {
                        if (curNote.IsSelected)
                        {
                            curNote.IsProtected = false;
                            curNote.Lyric = lyrics;
                            succeeded = true;
                        }
                        curNote = curNote.Next;
                    }

                    // ノートの歌詞変更を成功したら、原語をリセットする
                    if (succeeded) ts.Result = g2pa.ResetPhonemes((IntPtr)activePart);
                }
            }
        }

        /// <summary>
        /// 音符に入力された歌詞を左にひとつスライドさせる，原語(Phonemes)も同様
        /// 歌詞入力モードが`音符`のときに使用する
        /// </summary>
        public void LyricMoveLeft()
        {
            var activePart = ActivePart;
            if (activePart is null || activePart.NumNotes == 0) return;

            // Phonemes are regenerated through this manager after the shift, so the method does
            // nothing without one.
            var g2pa = GetG2PAManager(activePart);
            if (g2pa is null) return;

            var targetNotes = new List<WIVSMNote>();
            GetStraightSelectedNote(ref targetNotes);
            if (targetNotes.Count == 0) return;

            using (var ts = new Transaction(Sequence, true))
            {
                if (targetNotes.Count == 1)
                {
                    // With one selected note, the whole tail of the part shifts left by one. The
                    // previous note takes the selected note's lyric, phonemes, protection and
                    // selection, and then each later note takes its successor's values. The last
                    // note becomes "-" and unselected, so lyrics a b c d with b selected end as b
                    // c d -.
                    var topNote = targetNotes[0];
                    // 選択ノートが先頭音だったらなにもしない
                    var prev = topNote.Prev;
                    if (prev is not null)
                    {
                        // Protection is cleared before the lyric is written and is then set to the
                        // source note's flag, so protection travels with the lyric.
                        if (prev.IsProtected) prev.IsProtected = false;
                        prev.Lyric = topNote.Lyric;
                        prev.SetPhonemes(topNote.Phonemes, true);
                        prev.IsProtected = topNote.IsProtected;
                        prev.IsSelected = topNote.IsSelected;
                    }

                    while (topNote is not null)
                    {
                        if (topNote.IsProtected) topNote.IsProtected = false;
                        if (topNote.Next is null)
                        {
                            // 最終音
                            topNote.Lyric = @"-";
                            topNote.IsSelected = false;
                        }
                        else
                        {
                            topNote.Lyric = topNote.Next.Lyric;
                            topNote.SetPhonemes(topNote.Next.Phonemes, true);
                            topNote.IsProtected = topNote.Next.IsProtected;
                            topNote.IsSelected = topNote.Next.IsSelected;
                        }
                        topNote = topNote.Next;
                    }
                }
                else
                {
                    // With a contiguous run selected, only the run shifts. Each note's values go
                    // to its predecessor, and the run's last note becomes "-" and unselected.
                    // Lyrics a b c d with b and c selected become b c - d, and the selection moves
                    // to the first two notes.
                    foreach (var note in targetNotes)
                    {
                        if (note.Prev is not null)
                        {
                            // 1つ前のノートに歌詞をコピー
                            if (note.Prev.IsProtected) note.Prev.IsProtected = false;
                            note.Prev.Lyric = note.Lyric;
                            note.Prev.SetPhonemes(note.Phonemes, true);
                            note.Prev.IsProtected = note.IsProtected;
                            note.Prev.IsSelected = note.IsSelected;
                        }

                        // 最終音：選択解除して終わり
                        if (targetNotes[targetNotes.Count - 1].Equals(note))
                        {
                            if (note.IsProtected) note.IsProtected = false;
                            note.Lyric = @"-";
                            note.IsSelected = false;
                            break;
                        }
                    }
                }

                // One phoneme reset for the whole part follows the shift, and its success becomes
                // the transaction result.
                ts.Result = g2pa.ResetPhonemes((IntPtr)activePart);
            }
        }

        /// <summary>
        /// 音符に入力された歌詞を右にひとつスライドさせる，原語(Phonemes)も同様
        /// 歌詞入力モードが`音符`のときに使用する
        /// </summary>
        public void LyricMoveRight()
        {
            var activePart = ActivePart;
            if (activePart is null || activePart.NumNotes == 0) return;

            var g2pa = GetG2PAManager(activePart);
            if (g2pa is null) return;

            var targetNotes = new List<WIVSMNote>();
            GetStraightSelectedNote(ref targetNotes);
            if (targetNotes.Count == 0) return;

            using (var ts = new Transaction(Sequence, true))
            {
                if (targetNotes.Count == 1)
                {
                    // With one selected note, the walk starts from the part's last note and moves
                    // backward, each note taking the values of the one before it. It stops at the
                    // selected note, which becomes "-" and unselected. Lyrics a b c d with b
                    // selected end as a - b c, and the selection mark moves to the note now
                    // holding b.
                    for (WIVSMNote lastNote = activePart.Notes[activePart.Notes.Count - 1]; lastNote is not null; lastNote = lastNote.Prev)
                    {
                        if (lastNote.Equals(targetNotes[0]))
                        {
                            if (lastNote.IsProtected) lastNote.IsProtected = false;
                            lastNote.Lyric = @"-";
                            lastNote.IsSelected = false;
                            break;
                        }

                        if (lastNote.IsProtected) lastNote.IsProtected = false;
                        lastNote.Lyric = lastNote.Prev.Lyric;
                        lastNote.SetPhonemes(lastNote.Prev.Phonemes, true);
                        lastNote.IsProtected = lastNote.Prev.IsProtected;
                        lastNote.IsSelected = lastNote.Prev.IsSelected;
                    }
                }
                else
                {
                    // With a contiguous run selected, the run is walked from its end so that each
                    // value is copied forward before it is overwritten. The run's first note
                    // becomes "-". Lyrics a b c d with b and c selected become a - b c, and the
                    // note after the run takes the last run note's values.
                    for (var i = targetNotes.Count - 1; 0 <= i; i--)
                    {
                        if (targetNotes[i].Next is not null)
                        {
                            // 1つ後ろのノートに歌詞をコピー
                            if (targetNotes[i].Next.IsProtected) targetNotes[i].Next.IsProtected = false;
                            targetNotes[i].Next.Lyric = targetNotes[i].Lyric;
                            targetNotes[i].Next.SetPhonemes(targetNotes[i].Phonemes, true);
                            targetNotes[i].Next.IsProtected = targetNotes[i].IsProtected;
                            targetNotes[i].Next.IsSelected = targetNotes[i].IsSelected;
                        }

                        // 先頭音：選択解除して終わり
                        if (targetNotes[0].Equals(targetNotes[i]))
                        {
                            if (targetNotes[i].IsProtected) targetNotes[i].IsProtected = false;
                            targetNotes[i].Lyric = @"-";
                            targetNotes[i].IsSelected = false;
                            break;
                        }
                    }
                }

                ts.Result = g2pa.ResetPhonemes((IntPtr)activePart);
            }
        }

        /// <summary>
        /// 選択音符の原語保護状態を返す
        /// true: 保護ON
        /// false: 保護OFF
        /// null: 未選択または保護状態が混在
        /// </summary>
        public bool? GetPhoneticSymbolProtectState()
        {
            // With no active part, no notes or no selection the result is false. Otherwise the
            // first selected note fixes true or false, and the first selected note that disagrees
            // turns the result into null and ends the scan.
            if (ActivePart is null) return false;
            if (ActivePart.NumNotes == 0) return false;
            if (GetNumSelectedNote() == 0) return false;

            bool? isProtected = null;
            var curNote = ActivePart.GetNote(0);
            while (curNote is not null)
            {
                if (curNote.IsSelected)
                {
                    if (curNote.IsProtected)
                    {
                        if(isProtected is null)
                        { 
                            isProtected = true;
                        }
                        else if (isProtected == false)
                        {
                            isProtected = null;
                            break;
                        }
                    }
                    else
                    {
                        if(isProtected is null)
                        { 
                            isProtected = false;
                        }
                        else if (isProtected == true)
                        {
                            isProtected = null;
                            break;
                        }
                    }
                }
                curNote = curNote.Next;
            }

            return isProtected;
        }

        /// <summary>
        /// 音符に入力された歌詞の原語保護設定を反転する．
        /// </summary>
        public void ChangePhoneticSymbolProtect()
        {
            // The target flag is true unless every selected note is already protected. A mixed or
            // fully unprotected selection becomes protected, and a fully protected one becomes
            // unprotected. The transaction result is set to true unconditionally, and a
            // PhoneticSymbolProtect update follows.
            var activePart = ActivePart;
            if (activePart is null || activePart.NumNotes == 0) return;

            var prevIsProtected = false;
            var isProtected = GetPhoneticSymbolProtectState();
            if (isProtected == false || isProtected is null)
            {
                //選択ノートのうち１つでも保護がオンでなかったら保護をONにする
                prevIsProtected = true;
            }

            using (var ts = new Transaction(Sequence, true))
            {
                var curNote = activePart.GetNote(0);
                while (curNote is not null)
                {
                    if (curNote.IsSelected && curNote.IsProtected != prevIsProtected)
                    {
                        curNote.IsProtected = prevIsProtected;
                    }
                    
                    curNote = curNote.Next;
                }

                ts.Result = true;
            }

            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PhoneticSymbolProtect);
        }

        /// <summary>
        /// 与えた高さから音階番号を取得する
        /// </summary>
        public int GetNoteNumber(double height, Point pt)
        {
            // Counts key rows upward from the bottom edge. With height 900, y = 870 and 30 px
            // rows, (900 − 870)/30 = 1. The cast truncates toward zero.
            return (int)((height - pt.Y) / OneKeyHeight);
        }

        /// <summary>
        /// キーボードの音名ハイライトを更新する
        /// </summary>
        public void UpdateKeyboardHighlight(int number)
        {
            // Delegates to the piano-roll header; it does nothing when that view is unavailable.
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            PianorollHeaderView view = window?.xMusicalEditorDiv?.xPianorollHeaderView;
            if (view is null) return;
            view.RedrawKeyboardHighlight(number);
        }

        /// <summary>
        /// 音符の位置を調べて，部分音かそうでないかを返す
        /// Normal(先頭音)，EndSyllable
        /// BeforeEndSyllable，AfterEndSyllable
        /// </summary>
        private NotePositionKind CheckNotePositionKind(WIVSMMidiPart part, int tick)
        {
            // A lyric that is exactly "-" is Melisma, any other lyric containing a hyphen is
            // Syllable, and the rest are EndSyllable. A null lyric would throw here.
            Func<string, SyllableType> analysisLyric = delegate(string lyric)
            {
                return lyric.Equals("-") ? SyllableType.Melisma : lyric.Contains("-") ? SyllableType.Syllable : SyllableType.EndSyllable;
            };
            
            var posKind = NotePositionKind.Normal;
            
            var notes = part.Notes;
            if (notes is null || notes.Count == 0) return posKind;

            // 挿入する音符の左右にある音符をそれぞれ取得する
            // 挿入する音符が連続音の先頭・末尾にあるかどうかは、この段階では関係なし
            WIVSMNote leftNote = null;
            WIVSMNote rightNote = null;
            // The left note is the last note starting at or before tick, and the right note is the
            // first starting after it.
            foreach (var note in notes)
            {
                if (tick < note.AbsPosition.Tick)
                {
                    rightNote = note;
                    break;
                }
                leftNote = note;
            }
            
            // leftNote・rightNoteのどちらかがnullだったら、先頭か末尾であると定義する
            if ((leftNote is null && rightNote is not null) || (leftNote is not null && rightNote is null))
            {
                posKind = NotePositionKind.Normal;
            }
            else // どちらもnullでない場合は両方チェックが必要
            {
                // Between two notes, the left lyric decides the kind. Syllable gives
                // BeforeEndSyllable and EndSyllable gives Normal.
                var diviKind = analysisLyric(leftNote.Lyric);
                switch (diviKind)
                {
                    case SyllableType.Syllable:
                        posKind = NotePositionKind.BeforeEndSyllable;
                        break;
                    case SyllableType.EndSyllable:
                        posKind = NotePositionKind.Normal;
                        break;
                    case SyllableType.Melisma:
                        // A Melisma left note is traced back through earlier notes to the first
                        // non-Melisma lyric. "hel-" followed by "-" gives BeforeEndSyllable, and
                        // "lo" followed by "-" gives Normal. If every earlier lyric is "-", the
                        // kind stays Normal.
                        bool det = false;
                        // leftNoteが音節の途中でないかをチェック
                        for (leftNote = leftNote.Prev; leftNote is not null; leftNote = leftNote.Prev)
                        {
                            diviKind = analysisLyric(leftNote.Lyric);
                            switch (diviKind)
                            {
                                case SyllableType.Syllable:
                                    posKind = NotePositionKind.BeforeEndSyllable;
                                    det = true;
                                    break;
                                case SyllableType.EndSyllable:
                                    posKind = NotePositionKind.Normal;
                                    det = true;
                                    break;
                            }
                            if (det)
                            {
                                break;
                            }
                        }
                        break;
                }
            }

            return posKind;
        }

        /// <summary>
        /// Parameter制御を開く
        /// </summary>
        public void OpenParameterView()
        {
            // Shows the splitter and restores the area height saved by the height callback, which
            // writes the same value back to settings. It also disables the add-parameter button
            // and raises OpenParameterView. Nothing happens when the splitter or the header view
            // is missing.
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            if (window?.xMusicalEditorDiv?.xSplitter is null) return;
            if (window?.xMusicalEditorDiv?.xParameterHeaderView is null) return;

            window.xMusicalEditorDiv.xSplitter.Visibility = Visibility.Visible;
            ControlParameterAreaHeight = new GridLength(Settings.Default.Musical_ControlParameter_Height);
            window.xMusicalEditorDiv.xParameterHeaderView.xAddParameterButton.IsEnabled = false;
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.OpenParameterView);
        }

        /// <summary>
        /// 現在編集しているコントロールパラメータの選択済み個数
        /// </summary>
        public int GetNumSelectedControlParameter()
        {
            // Counts only the controller type currently being edited. A type that maps to Unknown
            // counts as having no controllers, and null entries are not counted.
            if (ActivePart is null) return 0;

            var cType = Common.CtrlParamTypeToVSMControllerType(ControlParameterType);
            if (cType == VSMControllerType.Unknown) return 0;

            ulong numController = ActivePart.GetNumController(cType);
            if (numController == 0) return 0;

            int numSelected = 0;
            for (ulong i = 0; i < numController; i++)
            {
                var c = ActivePart.GetController(cType, i);
                if (c?.Selected == true) numSelected++;
            }
            return numSelected;
         }

        /// <summary>
        /// 現在編集しているコントロールパラメータの選択済み最初の要素を取得する
        /// </summary>
        public WIVSMMidiController GetHeadSelectedControlParameter()
        {
            // Returns the lowest-index selected controller of the edited type, or null when none
            // is selected or the type maps to Unknown.
            if (ActivePart is null) return null;

            VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(ControlParameterType);
            if (cType == VSMControllerType.Unknown) return null;

            ulong numController = ActivePart.GetNumController(cType);
            if (numController == 0) return null;

            for (ulong i = 0; i < numController; i++)
            {
                var c = ActivePart.GetController(cType, i);
                if (c?.Selected == true) return c;
            }
            return null;
        }

        /// <summary>
        /// 現在編集しているコントロールパラメータを範囲内ですべて削除する
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="isAllDelete">選択項目を含む全項目を削除するかどうか</param>
        /// <returns></returns>
        public bool RemoveControlParameter(int start, int end, bool isAllDelete)
        {
            // Removes controllers of the edited type whose part-relative tick lies in [start,
            // end], both ends included. The walk goes down from the last index so removals do not
            // shift pending indices. With isAllDelete false, selected controllers in the range are
            // kept and only unselected ones are removed.
            WIVSMMidiPart activePart = ActivePart;
            if (activePart is null) return false;

            VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(ControlParameterType);
            for (ulong i = activePart.GetNumController(cType); 0 < i; i--)
            {
                var c = activePart.GetController(cType, i - 1);
                if (c is null) continue;
                if (!(start <= c.RelPosition.Tick && c.RelPosition.Tick <= end)) continue;

                if (isAllDelete)
                {
                    if (!activePart.RemoveController(c)) return false;
                }
                else
                {
                    if (c.Selected == false)
                    {
                        if (!activePart.RemoveController(c)) return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 言語IDの取得
        /// </summary>
        public G2PAManagerLangID GetLangID(string voiceBankID)
        {
            // Returns the language of the first non-null voice bank whose CompID compares equal to
            // voiceBankID, cast to the G2PA language enum. It returns NUL when there is no
            // database or no match.
            G2PAManagerLangID langID = G2PAManagerLangID.NUL;
            if (App.DatabaseManager is not null)
            {
                for (ulong i = 0; i < App.DatabaseManager.NumVoiceBanks; ++i)
                {
                    VoiceBank voiceBank = App.DatabaseManager.GetVoiceBankByIndex(i);
                    if (voiceBank is not null &&
                        0 == voiceBank.CompID.CompareTo(voiceBankID))
                    {
                        langID = (G2PAManagerLangID)voiceBank.LangID;
                        break;
                    }
                }
            }
            return langID;
         }

        /// <summary>
        /// コンプIDから声素片取得
        /// </summary>
        private VoiceBank GetVoiceBankByCompID(string compID)
        {
            // Returns the default (null) for a null or empty id; otherwise it looks the id up in
            // the database.
            if (String.IsNullOrEmpty(compID))
            {
                return default(VoiceBank);
            }
            return App.DatabaseManager.GetVoiceBankByCompID(compID);
        }

        /// <summary>
        /// このパートに属するノートにアタック／リリース効果を一括設定する
        /// </summary>
        public void SetAttackReleaseEffect(AttackReleaseEffectIcon icon, float factor)
        {
            // Applies the icon's attack or release effect to every selected note in one
            // transaction. It sets the effect's identifiers, top factor and speed, adjusts vibrato
            // for release effects, and sets the HMM weight duration and weights. It then protects
            // the effect from being synchronised, and shows an error box if any step failed.
            if (icon is null || ActivePart is null) return;

            using (var ts = new Transaction(Sequence, true))
            {
                // 選択しているノートについてDVQMを設定する
                for (ulong i = ActivePart.NumNotes, j = 0; j < i; j++)
                {
                    var note = ActivePart.GetNote(j);
                    if (note is null) continue;

                    // Result is reset to true for every note, so an unselected note, or one
                    // skipped for lacking an effect object, carries no failure forward. The check
                    // at the bottom of the loop stops at the first selected note that fails.
                    ts.Result = true;
                    if (note.IsSelected)
                    {
                        var dvqm = note.GetDvqm(icon.IsAttack);
                        if (dvqm is null) continue;
                        // Each setter runs only if the previous one succeeded. The speed is fixed
                        // at 50.
                        ts.Result = dvqm.SetDBID(icon.DBID);

                        if (ts.Result) ts.Result = dvqm.SetNameID(icon.NameID);

                        if (ts.Result) ts.Result = dvqm.SetTopFactor(factor);

                        if (ts.Result) ts.Result = dvqm.SetSpeed(50);

                        // For a release effect, the note's vibrato is rebuilt. The vibrato type is
                        // cleared, the vibrato duration is set to the note length, and all Depth
                        // and Rate events are removed.
                        if (ts.Result && !icon.IsAttack)  // アタック効果指定時はビブラートに関する処理はスキップする。
                        {
                            // ・選択ノートの前に入っていたビブラートを取り除く。
                            note.VibratoType = VSMVibratoType.None;

                            // ・[ビブラートを有効にする期間]の指定値を選択ノートの長さにする
                            if (ts.Result) ts.Result = note.SetVibratoDuration(note.Duration.Tick);

                            // ・[膨らみ]のビブラートイベントを消す
                            if (ts.Result)
                            {
                                // Removing index 0 until the count reaches zero empties the list
                                // without any index shifting. A failed removal stops the loop, and
                                // the failure skips the remaining steps for this note.
                                while (0 < note.GetNumVibratoEvent(VSMVibratoEventType.Depth))
                                {
                                    ts.Result = note.RemoveVibratoEvent(VSMVibratoEventType.Depth, note.GetVibratoEvent(VSMVibratoEventType.Depth, 0));
                                    if (!ts.Result) break;
                                }
                            }

                            // ・[揺らぎ]のビブラートイベントを消す
                            if (ts.Result)
                            {
                                while (0 < note.GetNumVibratoEvent(VSMVibratoEventType.Rate))
                                {
                                    ts.Result = note.RemoveVibratoEvent(VSMVibratoEventType.Rate, note.GetVibratoEvent(VSMVibratoEventType.Rate, 0));
                                    if (!ts.Result) break;
                                }
                            }

                            // When the icon carries vibrato, one Depth event and one Rate event,
                            // each with value 64, are inserted at position 0. Failure of either
                            // insert fails the note.
                            if (ts.Result && icon.HasVibrato)
                            {
                                // 中位揺らぎの値が[64]になるように揺らぎのビブラートイベントを書く
                                // 中位膨らみの値が[64]になるように膨らみのビブラートイベントを書く
                                var newVibratoEvent_Depth = note.InsertVibratoEvent(0, VSMVibratoEventType.Depth, 64);
                                var newVibratoEvent_Rate = note.InsertVibratoEvent(0, VSMVibratoEventType.Rate, 64);
                                // Rate：揺れ
                                // Depth：膨らみ
                                if(newVibratoEvent_Depth is null || newVibratoEvent_Rate is null)
                                {
                                    ts.Result = false;
                                }
                            }
                        }

                        // The HMM weight duration becomes 33% of the note length, truncated: 480
                        // ticks give 158 and 960 give 316. Both weights are then set to 0.
                        if (ts.Result)
                        {
                            // 説明：選択ノートの[工程ウェイトの長さ]の指定値を選択ノート長の33%にする
                            ts.Result = note.SetHmmWeightDuration((int)(note.Duration.Tick * 0.33));
                        }
                        if (ts.Result)
                        {
                            // 説明：選択ノートの[歌詞への影響(Body)]と[歌詞への影響(Release)]のウェイトを設定する
                            ts.Result = note.SetHmmWeight(0, 0);
                        }

                        // ノート効果情報と同期しない．
                        note.GetDvqm(icon.IsAttack).SetProtect(true);
                    }

                    if (!ts.Result) break;
                }

                // A failure in any note shows a single general edit error.
                if (!ts.Result)
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_Edit_Note_Error);
                }
            }            
        }
        
        /// <summary>
        /// アタック・リリースの設定の解除
        /// </summary>
        public void ResetAttackReleaseEffect(bool isAttack)
        {
            // Removes attack or release effects from selected notes in one transaction, undoing
            // what SetAttackReleaseEffect applied.
            if (ActivePart is null) return;
            if (ActivePart.NumNotes == 0) return;

            using (var ts = new Transaction(Sequence, true))
            {
                ts.Result = false;
                var currNote = ActivePart.GetNote(0);
                while (currNote is not null)
                {
                    // As in SetAttackReleaseEffect, Result restarts at true for each note. Notes
                    // without the effect object are stepped past explicitly, because this loop
                    // advances at its bottom.
                    ts.Result = true;
                    if (currNote.IsSelected)
                    {
                        var dvqm = currNote.GetDvqm(isAttack);
                        if (dvqm is null)
                        {
                            currNote = currNote.Next;
                            continue;
                        }

                        // The protection set when the effect was applied is lifted before Reset.
                        dvqm.SetProtect(false);
                        ts.Result = dvqm.Reset();

                        // Clearing a release effect also clears the note's vibrato type, resets
                        // the vibrato duration to the note length, and removes all Depth and Rate
                        // events.
                        if (ts.Result && !isAttack)  // アタック効果指定時はビブラートに関する処理はスキップする。
                        {
                            // リリース効果を解除する場合は同時にビブラートも解除する
                            currNote.VibratoType = VSMVibratoType.None;

                            // 説明：[ビブラートを有効にする期間]の指定値を該当ノートの長さにする
                            if (ts.Result) ts.Result = currNote.SetVibratoDuration(currNote.Duration.Tick);

                            // 説明：[膨らみ]のビブラートイベントを取り除く
                            if (ts.Result)
                            {
                                while (0 < currNote.GetNumVibratoEvent(VSMVibratoEventType.Depth))
                                {
                                    ts.Result = currNote.RemoveVibratoEvent(VSMVibratoEventType.Depth, currNote.GetVibratoEvent(VSMVibratoEventType.Depth, 0));
                                    if (!ts.Result) break;
                                }
                            }

                            // 説明：[揺れ]のビブラートイベントを取り除く
                            if (ts.Result)
                            {
                                while (0 < currNote.GetNumVibratoEvent(VSMVibratoEventType.Rate))
                                {
                                    ts.Result = currNote.RemoveVibratoEvent(VSMVibratoEventType.Rate, currNote.GetVibratoEvent(VSMVibratoEventType.Rate, 0));
                                    if (!ts.Result) break;
                                }
                            }
                        }
                        
                        // The HMM weight duration goes back to 33% of the note length and the
                        // weights to 64/64, but only when the opposite effect is absent. If the
                        // other effect is still present, the values it set are left in place.
                        if (isAttack)
                        {
                            // リリース効果が指定されていなければHMMの設定を元に戻す
                            if(currNote.GetDvqm(false) is null)
                            {
                                // 指定値：該当ノートの長さの33%
                                if (ts.Result) ts.Result = currNote.SetHmmWeightDuration((int)(currNote.Duration.Tick * 0.33));
                                if (ts.Result) ts.Result = currNote.SetHmmWeight(64, 64);
                            }
                        }
                        else
                        {   
                            // アタック効果が指定されていなければHMMの設定を元に戻す
                            if (currNote.GetDvqm(true) is null)
                            {
                                // 指定値：該当ノートの長さの33%
                                if (ts.Result) ts.Result = currNote.SetHmmWeightDuration((int)(currNote.Duration.Tick * 0.33));
                                if (ts.Result) ts.Result = currNote.SetHmmWeight(64, 64);
                            }
                        }
                    }

                    if (!ts.Result) break;
                    currNote = currNote.Next;
                }

                if (!ts.Result)
                {
                    MessageBoxDeliverer.GeneralError(Application.Current.MainWindow, Resources.MsgBox_Edit_Note_Error);
                }
            }            
        }

        /// <summary>
        /// レンダリング済みスコアから音素毎の継続時間情報を作る
        /// </summary>
        public void AnalyzePhonemeDuration(WIVSMMidiPart midiPart)
        {
            // Rebuilds the frame-level phoneme runs for the part, then assigns each note a range
            // of those runs. Notes are first split into phoneme symbols, and continuation symbols
            // inherit the previous note's last phoneme. Notes are then matched from the last to
            // the first, with each match shrinking the search area for earlier notes. The result,
            // NotePhonemesCorrespondenceList, holds a note and a [begin, end) index range into
            // PhonemeDurationList, and FindPhonemeDurationByNote reads it.
            WIVSMSequence sequence = midiPart?.Sequence;
            if (sequence is null) return;

            if (midiPart is null || midiPart.NumNotes == 0) return;
            int partPosition = midiPart.AbsPosition.Tick;
            UpdatePhonemeDurationList(midiPart);
            if (0 == PhonemeDurationList.Count) return;

            NotePhonemesCorrespondenceList.Clear();
            var phonemesOfNote = new List<Tuple<WIVSMNote, List<string>>>();
            WIVSMNote prevNote = midiPart.GetNote(0);
            if (prevNote is null) return;
            while (prevNote is not null)
            {
                var t = Tuple.Create<WIVSMNote, List<string>>(prevNote, new List<string>());
                // Phoneme symbols are separated by spaces, and empty entries are dropped.
                foreach (var s in prevNote.Phonemes.Split(new string[]{" ", ""},
                    StringSplitOptions.RemoveEmptyEntries))
                {
                    t.Item2.Add(s);
                }
                // A note without phoneme symbols ends the analysis, leaving the cleared
                // correspondence list empty.
                if (0 == t.Item2.Count) return;
                // A note whose first symbol is "-" continues the previous note's sound. The symbol
                // is replaced by the previous note's last phoneme, and the run covering this
                // note's start frame is split there.
                if((t.Item2[0].CompareTo("-") == 0) && 0 != phonemesOfNote .Count)
                {
                    var prevPhonemes = phonemesOfNote[phonemesOfNote.Count - 1].Item2;
                    t.Item2[0] = prevPhonemes[prevPhonemes.Count - 1];

                    // Frame index = samples from the part start to the note, plus the sequence's
                    // presend time, divided by samples per frame (integer division). For example,
                    // 500 ms at 44100 Hz is 22050 samples, which at 256 samples per frame is frame
                    // 86.
                    double beginMidisec = sequence.GetMillisecFromTick(new VSMAbsTick(partPosition), prevNote.AbsPosition) + sequence.PresendTime;
                    long beginFrame = sequence.GetSampleFromMillisec(beginMidisec, sequence.GetSamplingRate()) / sequence.NumSampleInFrame;
                    for (int j = PhonemeDurationList.Count, k = 0; k < j; k++)
                    {
                        var item = PhonemeDurationList[k];
                        if (beginFrame < item.BeginFrame) break;
                        // A run strictly straddling the note's start frame is cut in two with the
                        // same phoneme. Frames 100–130 with a note at 110 become 100–110 and
                        // 110–130, so a run begins exactly at the continuing note.
                        if (item.BeginFrame < beginFrame && beginFrame < item.EndFrame)
                        {
                            var newItem = new PhonemeDuration(beginFrame, item.EndFrame, item.Phoneme);
                            item.EndFrame = beginFrame;
                            PhonemeDurationList.RemoveAt(k);
                            PhonemeDurationList.Insert(k, item);
                            PhonemeDurationList.Insert(k + 1, newItem);
                            break;
                        }
                    }
                }
                phonemesOfNote.Add(t);
                prevNote = prevNote.Next;
            }

            VoiceBank voiceBank = App.DatabaseManager.GetVoiceBankByCompID(midiPart.VoiceBankID);
            if (voiceBank is null) return;

            int count = PhonemeDurationList.Count;
            // prevBeginFrame is the lowest frame already claimed by a later note. It starts at the
            // end of the last run, so the last note is never skipped for that reason.
            long prevBeginFrame = PhonemeDurationList[count - 1].EndFrame;
            //後ろのノートから順にループ
            for (int i = phonemesOfNote.Count - 1; 0 <= i; i--)
            {
                prevNote = phonemesOfNote[i].Item1;
                // A note before the sequence start ends the matching for it and every earlier
                // note.
                if(prevNote.AbsPosition.Tick < 0) break;

                //ノートの開始位置を求める
                double beginMilliSec = sequence.GetMillisecFromTick(new VSMAbsTick(partPosition), prevNote.AbsPosition) + sequence.PresendTime;
                long beginFrame = sequence.GetSampleFromMillisec(beginMilliSec, sequence.GetSamplingRate()) / sequence.NumSampleInFrame;
                //ノートの終端を求める
                double endMilliSec = sequence.GetMillisecFromTick(new VSMAbsTick(partPosition), prevNote.AbsEnd) + sequence.PresendTime;
                long endFrame = sequence.GetSampleFromMillisec(endMilliSec, sequence.GetSamplingRate()) / sequence.NumSampleInFrame;

                // A note starting at or after the region already claimed by a later note is
                // skipped and gets no entry.
                if(prevBeginFrame <= beginFrame) continue;
                
                //該当ノートの音素列を作る
                var prevPhonemes = phonemesOfNote[i].Item2;
                // 母音の位置 counter
                int vowelIndexInPrevPhonemes = 0;
                // The anchor is the note's first vowel symbol. When none is found the index stays
                // 0, so the first symbol is used.
                for (var j = 0; j < prevPhonemes.Count; j++)
                {
                    if (IsVowel((G2PAManagerLangID)voiceBank.LangID, prevPhonemes[j]))
                    {
                        vowelIndexInPrevPhonemes = j;
                        break;
                    }
                }

                //開始位置を調べる
                int? prevIndex = null;
                // Only runs before count are searched. The chosen run is the highest-index one
                // whose phoneme equals the anchor and whose frames contain the note's start frame.
                for (int j = count - 1; 0 <= j; j--)
                {
                    if (PhonemeDurationList[j].Phoneme.CompareTo(prevPhonemes[vowelIndexInPrevPhonemes]) == 0 && PhonemeDurationList[j].BeginFrame <= beginFrame && beginFrame < PhonemeDurationList[j].EndFrame)
                    {
                        prevIndex = j;
                        break;
                    }
                }

                //prevIndexが数字の時、前音との調整を入れる
                if (prevIndex.HasValue)
                {
                    // Extends backward while the preceding runs match the symbols before the
                    // anchor one by one, such as a consonant before the vowel. smallestIndex is
                    // the first matched run.
                    int smallestIndex = prevIndex.Value;
                    //beginFrameを調べる
                    int d = 1;
                    while( 0 <= vowelIndexInPrevPhonemes - d )
                    {
                        if (prevIndex - d < 0 || PhonemeDurationList[prevIndex.Value - d].Phoneme.CompareTo(prevPhonemes[vowelIndexInPrevPhonemes - d]) != 0)
                            break;
                        smallestIndex = prevIndex.Value - d;
                        d++;
                    }
                    
                    // Extends forward while the runs match the symbols after the anchor and begin
                    // before the note's end frame. greatestIndex is exclusive.
                    int greatestIndex = prevIndex.Value;
                    d = 0;
                    while( vowelIndexInPrevPhonemes + d < prevPhonemes.Count )
                    {
                        if (count <= prevIndex + d || endFrame <= PhonemeDurationList[prevIndex.Value + d].BeginFrame || PhonemeDurationList[prevIndex.Value + d].Phoneme.CompareTo(prevPhonemes[vowelIndexInPrevPhonemes + d]) != 0)
                            break;
                        greatestIndex = prevIndex.Value + d + 1;
                        d++;
                    }
                    // For phonemes k a at start frame 105, with run j = a (104–130) and run j−1 =
                    // k (100–104), the backward step accepts k and the forward step accepts a. The
                    // entry is (note, j−1, j+1). The next earlier note then searches only runs
                    // below j−1 and frames before 100.
                    NotePhonemesCorrespondenceList.Add(new NotePhonemesCorrespondence(prevNote, smallestIndex, greatestIndex));
                    count = smallestIndex;
                    prevBeginFrame = PhonemeDurationList[smallestIndex].BeginFrame;
                }
            }
        }

        /// <summary>
        /// 言語に応じて、母音かどうかを確認する
        /// </summary>
        public bool IsVowel(G2PAManagerLangID langID, string phoneme)
        {
            // Tests membership in a fixed per-language symbol list. A language without a list
            // yields false for every symbol, so AnalyzePhonemeDuration then anchors on the note's
            // first symbol.
            var vowels = new List<string>();
            switch (langID)
            {
                case G2PAManagerLangID.JPN:
                    vowels = new List<string>() { "a", "i", "M", "e", "o" };
                    break;
                case G2PAManagerLangID.ENG:
                    vowels = new List<string>() { "@", "V", "e", "I", "i:", "{", "O:", "Q", "U", "u:", "@r", "eI", "aI", "OI", "@U", "aU", "I@", "e@", "U@", "O@","Q@", "Asp" };  // 母音の定義
                    break;
                case G2PAManagerLangID.ESP:
                    vowels = new List<string>() { "a", "e", "i", "o", "u" };
                    break;
                case G2PAManagerLangID.CHS:
                    vowels = new List<string>() { "a", "o", "7", "aI", "ei", "@`", "AU", "@U", "a_n", "@_n", "AN", "@N", "i\\", "i`", "i", "ia", "iE_r", "iAU", "i@U", "iE_n", "i_n", "iAN", "iN", "iUN", "u", "ua", "uo", "uaI", "uei", "ua_n", "u@_n", "uAN", "UN", "u@N", "y", "yE_r", "y{_n", "y_n" };
                    break;
                case G2PAManagerLangID.KOR:
                    vowels = new List<string>() { "a", "ja", "7", "j7", "o", "jo", "u", "ju", "M", "i", "e", "je", "oa", "u7", "ue", "ui", "Mi", "QNa", "QN7", "QNo", "QNu", "QNM", "QNi", "QNe", "Qra", "Qr7", "Qro", "Qru", "QrM", "Qri", "Qre", "Qna", "Qn7", "Qno", "Qnu", "QnM", "Qni", "Qne", "Qma", "Qm7", "Qmo", "Qmu", "QmM", "Qmi", "Qme" };
                    break;
                default:
                    break;
            }
            return vowels.Contains(phoneme);
        }

        /// <summary>
        /// ノートの音素継続時間情報を探す
        /// </summary>
        public List<PhonemeDuration> FindPhonemeDurationByNote(WIVSMNote note)
        {
            // Returns the runs in [BeginIndex, EndIndex) of the first entry for the note. The list
            // is empty when the note has no entry or no runs exist, which is the case before
            // AnalyzePhonemeDuration has run.
            var r = new List<PhonemeDuration>();
            int beginIndex = -1;
            int endIndex = -1;
            foreach (var n in NotePhonemesCorrespondenceList)
            {
                if (n.Note.Equals(note))
                {
                    beginIndex = n.BeginIndex;
                    endIndex = n.EndIndex;
                    break;
                }
            }

            if (beginIndex == -1 && endIndex == -1) return r;
            if (0 == PhonemeDurationList.Count) return r;
            for (int i = beginIndex; i < endIndex; i++)
            {
                r.Add(PhonemeDurationList[i]);
            }
            return r;
        }
        
        /// <summary>
        /// フォネーム継続時間情報を更新する
        /// </summary>
        private void UpdatePhonemeDurationList(WIVSMMidiPart midiPart)
        {
            // Treats each rendered-score entry as one frame, with index i as the frame number, and
            // merges consecutive frames of the same phoneme into runs of [BeginFrame, EndFrame).
            // Null entries are skipped without breaking a run.
            if (midiPart is null) return;

            PhonemeDurationList.Clear();
            var curDuration = new PhonemeDuration(0, 0, string.Empty);
            var numRenderedScore = midiPart.NumRenderedScore;
            for (ulong i = 0; i < numRenderedScore; i++)
            {
                VSMRenderedScoreData vp = midiPart.GetRenderedScore(i);
                if (vp is null) continue;

                var ph = vp.Phoneme;
                // The frame's phoneme is FromPhU while FwIndex is below LeftDur, and ToPhU after
                // that. A phoneme equal to "Sil" is treated as empty.
                string currPhoneme = (ph.FwIndex < ph.LeftDur) ? ph.FromPhU : ph.ToPhU;
                if (currPhoneme.CompareTo("Sil") == 0) currPhoneme = string.Empty;

                // A new run starts when the phoneme differs from the current run's, or when
                // FwIndex equals LeftDur and BwIndex equals RightDur. The second condition splits
                // even identical phonemes. Empty phonemes are never stored, so frames Sil Sil a a
                // a k produce runs a 2–5 and k 5–6.
                if (curDuration.Phoneme.CompareTo(currPhoneme) != 0 || (ph.FwIndex == ph.LeftDur && ph.BwIndex == ph.RightDur))
                {
                    // 保存する
                    if (!string.IsNullOrEmpty(curDuration.Phoneme))
                    {
                        PhonemeDurationList.Add(curDuration);
                    }

                    // 処理開始
                    curDuration.BeginFrame = (long)i;
                    curDuration.EndFrame = (long)i +1;
                    curDuration.Phoneme = currPhoneme;
                }
                else
                {
                    // 処理中
                    curDuration.EndFrame++;
                }

            }
            // The run still open at the end of the loop is stored as well, unless its phoneme is
            // empty.
            if (!String.IsNullOrEmpty(curDuration.Phoneme))
            {
                PhonemeDurationList.Add(curDuration);
            }
        }

        /// <summary>
        /// Quantize前の状態へ戻す
        /// これをすると，次のQuantizeコンボボックスの変更が捨てられてしまうのに注意
        /// </summary>
        public void ClearTemporaryQuantizeSettings()
        {
            // Restores the quantize value saved when quantizing was switched off temporarily.
            // Assigning Quantize raises its own view update.
            if (IsTemporaryQuantizeOff)
            {
                IsTemporaryQuantizeOff = false;
                Quantize = PrevQuantizeType;
            }
        }

        /// <summary>
        /// n.再生位置が、エディタの表示範囲内であるかを確認する
        /// </summary>
        public bool IsInsideSongPosition()
        {
            // The playhead counts as visible when its pixel position lies within the piano-roll
            // viewport, both edges included. The result is false when the viewer is unavailable.
            ZoomScrollViewer scrollViewer = (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.xPianorollViewer;
            if (scrollViewer is null) return false;

            var start = scrollViewer.HorizontalOffset;
            var end = scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth;
            var pos = CalcTickToViewPosition((int)SongPosition);
            if (start <= pos && pos <= end) return true;
            return false;
        }

        /// <summary>
        /// 再生位置(水平)が範囲内に入るようにスクロールする
        /// </summary>
        public void HorizontalScrollWithSongPosition()
        {
            // When the playhead is off screen, it is placed 30 px in from the left edge. At zoom
            // 1, a position of 1920 ticks is 100 px, giving an offset of 70.
            if (IsInsideSongPosition())
            {
                return;
            }
            // 再生位置を左端との間に1音挿み、表示している範囲内に含むように左端の座標を更新する
            ScrollToHorizontalOffset(CalcTickToViewPosition((int)SongPosition) - _keyBaseHeight);
        }
        
        /// <summary>
        /// 再生位置(水平)がアクティブパートの先頭になるようにスクロールする
        /// </summary>
        public void HorizontalScrollWithActivePart()
        {
            // Puts the active part's start 30 px in from the left edge, independent of the
            // playhead.
            if (ActivePart is null) return;

            // 再生位置を左端との間に1音挿み、表示している範囲内に含むように左端の座標を更新する
            ScrollToHorizontalOffset(CalcTickToViewPosition(ActivePart.AbsPosition.Tick) - _keyBaseHeight);
        }
        
        /// <summary>
        /// 全体の録音中かどうか得
        /// </summary>
        public bool IsRecording()
        {
            // Recording state belongs to the track editor's view model. A missing window or view
            // model reads as not recording.
            MainWindow window = Application.Current?.MainWindow as MainWindow;
            TrackEditorViewModel viewModel = window?.xTrackEditorDiv?.DataContext as TrackEditorViewModel;
            return viewModel?.IsRecording == true;
        }

        /// <summary>
        /// ビューモデルの変更があった
        /// </summary>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            // Receives the main view model's notifications. It wires up observers, stores the
            // clipboard, and translates other kinds into UpdateViewEvent flags.
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserver:
                    var observer = addition as WIVSMUpdateObserver;
                    // Each notification of this kind adds the handler to the observer passed in.
                    // Model changes then reach OnUpdateObserverNotified.
                    observer.Notified += OnUpdateObserverNotified;
                    break;

                case UpdateViewModelKind.RendererObserver:
                    var renderer = addition as WIVSMRendererObserver;
                    renderer.Progressed += OnRendererProgressed;
                    renderer.Completed += OnRendererCompleted;
                    break;

                case UpdateViewModelKind.Sequence:
                    (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.InitializePianorollViewerScroll();
                    // After the piano-roll scroll is reinitialised, a newly loaded sequence resets
                    // the grid to eighths. The Quantize callback raises its own update before the
                    // Sequence update.
                    Quantize = QuantizeTypeEnum.Eighth;
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence);
                    break;

                case UpdateViewModelKind.Clipboard:
                    Clipboard = addition as WIVSMClipboard;
                    break;

                case UpdateViewModelKind.RepeatMarker:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.RepeatMarker);
                    break;
                
                case UpdateViewModelKind.ActiveTrack:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActiveTrack);
                    break;
                
                case UpdateViewModelKind.ActivePart:
                    var p = addition as WIVSMPart;
                    // A non-MIDI part is ignored, while a null addition still raises the
                    // ActivePart update.
                    if (p is not null && p.Type is not VSMPartType.Midi) break;

                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePart);
                    break;
                
                case UpdateViewModelKind.Selection:
                    // Only Part selection changes are forwarded; other selection event types are
                    // dropped.
                    if (addition is UpdateEventType eventType)
                    {
                        switch (eventType)
                        {
                            case UpdateEventType.Part:
                                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelection);
                                break;
                        }
                    }
                    break;
                
                case UpdateViewModelKind.TimeSigs:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfos);
                    break;
                
                case UpdateViewModelKind.MeasureOffset:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.MeasureOffset);
                    break;
                
                case UpdateViewModelKind.PartName:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartName);
                    break;
            }
        }

        /// <summary>
        /// 監視系の通知イベント
        /// </summary>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
        {
            // Dispatches model notifications by the type of the changed objects. Types not listed
            // fall through to a generic Model update that carries the arguments.
            Type type = args.ObjectsType;
            VSMNotifyType notifyType = args.NotifyType;
            if (type == typeof(WIVSMMidiTrack))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidRemove:
                        // Removal of the active track clears it on the main view model, raises one
                        // ActiveTrack update and stops. The scan ends at the first object that is
                        // not a track.
                        foreach (var o in args.Objects)
                        {
                            var track = o as WIVSMMidiTrack;
                            if (track is null) break;
                            if (track.Equals(ActiveTrack))
                            {
                                MainViewModel vm = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
                                if (vm is not null)
                                {
                                    vm.ActiveTrack = null;
                                }
                                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActiveTrack);
                                return;
                            }
                        }
                        break;

                    case VSMNotifyType.DidUpdateColor:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackColor, args);
                        break;

                    case VSMNotifyType.DidUpdateSinger:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Singer);
                        break;
                    
                    case VSMNotifyType.DidUpdateStyleName:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Style);
                        break;
                }
            }
            else if (type == typeof(WIVSMNote))
            {
                // Only notes whose part belongs to the active track count, and the first such note
                // raises one update for the whole batch.
                foreach (var o in args.Objects)
                {
                    var note = o as WIVSMNote;
                    if (note is null) break;

                    // A note's parent is its part, and the part's parent is the track it is
                    // compared with.
                    if (!(ActiveTrack?.Equals(note.Parent.Parent) ?? false)) continue;

                    switch (notifyType)
                    {
                        case VSMNotifyType.DidInsert:
                        case VSMNotifyType.DidRemove:
                        case VSMNotifyType.DidUpdatePos:
                        case VSMNotifyType.DidUpdateDuration:
                        case VSMNotifyType.DidUpdateNoteNumber:
                        case VSMNotifyType.DidUpdateNoteProtection:
                        case VSMNotifyType.DidUpdateLyric:
                        case VSMNotifyType.DidUpdatePhonemes:
                            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Note);
                            break;

                        case VSMNotifyType.DidUpdateNoteVelocity:
                            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.NoteVelocity);
                            break;

                        case VSMNotifyType.DidUpdateNoteExpression:
                            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.NoteExpression);
                            break;

                        case VSMNotifyType.DidUpdateHmmWeightDuration:
                        case VSMNotifyType.DidUpdateHmmWeight:
                        case VSMNotifyType.DidUpdateVibratoType:
                        case VSMNotifyType.DidUpdateVibratoDuration:
                            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.AttackReleaseEffect);
                            break;
                    }
                    break;
                }
            }
            else if (type == typeof(WIVSMMidiController))
            {
                // Controller insertions, removals, moves and value changes all map to one
                // ControlParameter update.
                switch (notifyType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                    case VSMNotifyType.DidUpdatePos:
                    case VSMNotifyType.DidUpdateValue:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ControlParameter);
                        break;
                }
            }
            else if (type == typeof(WIVSMEffectValue))
            {
                if (notifyType == VSMNotifyType.DidUpdateValue)
                {
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.MidiEffect);
                }
            }
            else if (type == typeof(WIVSMDvqm))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidUpdateDvqmDBID:
                    case VSMNotifyType.DidUpdateDvqmNameID:
                    case VSMNotifyType.DidUpdateDvqmTopFactor:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.AttackReleaseEffect);
                        break;
                }
             }
            else if (type == typeof(WIVSMTempo))
            {
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TempoSectionInfos);
            }
            else if (type == typeof(WIVSMTimeSig))
            {
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfos);
            }
            else
            {
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, args);
            }
        }

        /// <summary>
        /// レンダリング進行度イベントイベント
        /// </summary>
        private void OnRendererProgressed(RendererObserverProgressEventArgs args)
        {
            // The event is forwarded first, and then the active part is marked as rendering when
            // the progress concerns it.
            RendererProgressed?.Invoke(args);
            if (ActivePart is not null && args.MidiPart.Equals(ActivePart))
            {
                IsRenderingActivePart = true;
            }
        }
        
        /// <summary>
        /// このパートがレンダリング中/ではないかどうか
        /// </summary>
        public bool IsRenderingActivePart { get; private set; }

        /// <summary>
        /// レンダリング完了イベント
        /// </summary>
        private void OnRendererCompleted(RendererObserverCompleteEventArgs args)
        {
            // Completion of the active part clears the flag that OnRendererProgressed set.
            RendererCompleted?.Invoke(args);
            if (ActivePart is not null && args.MidiPart.Equals(ActivePart))
            {
                IsRenderingActivePart = false;
            }
        }
 
        /// <summary>
        /// ペースト
        /// </summary>
        public void PasteParameter()
        {
            // Pastes clipboard notes and breakpoints at the playhead, keeping their spacing
            // relative to the earliest copied item. Notes and controllers are duplicated in one
            // transaction, and the destination part becomes active afterwards.
            if (Clipboard is null) return;

            // 貼り付け開始位置（最も早いTick）を求める
            bool isSet = false;
            int startPos = 0;
            if (0 < Clipboard.NumNote)
            {
                // With notes on the clipboard, the start is taken from the first clipboard note's
                // absolute position.
                startPos = Clipboard.GetNote(0).AbsPosition.Tick;
                isSet = true;
            }
            else if (Clipboard.HasCopyMidiController())
            {
                // Without notes, the start is the earliest absolute position among the first
                // controller of each type. The HMM controller types are excluded.
                foreach (VSMControllerType ctrlType in Enum.GetValues(typeof(VSMControllerType)))
                {
                    switch (ctrlType)
                    {
                        case VSMControllerType.DynamicsHmm:
                        case VSMControllerType.PitchBendHmm:
                        case VSMControllerType.WeightHmm:
                            break;
                        default:
                            if (0 < Clipboard.GetNumMidiPartController(ctrlType))
                            {
                                var midiController = Clipboard.GetMidiPartController(ctrlType, 0);
                                if (midiController is not null)
                                {
                                    if (!isSet)
                                    {
                                        startPos = midiController.Parent.AbsBegin.Tick + midiController.RelPosition.Tick;
                                        isSet = true;
                                    }
                                    else if (midiController.Parent.AbsBegin.Tick + midiController.RelPosition.Tick < startPos)
                                    {
                                        startPos = midiController.Parent.AbsBegin.Tick + midiController.RelPosition.Tick;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            if (!isSet)
            {
                return;
            }

            // ペースト先パートを決める
            WIVSMMidiPart pastePart = DeterminePartForCreatingNote((int)SongPosition, (0 < Clipboard.NumNote));
            // The destination is chosen at the playhead. A new part may be created only when notes
            // are being pasted, so controllers alone need an existing part.
            if (pastePart is null) return;

            // TickがstartPosだった時に、貼り付け位置にくるようペースト
            int pasteOffset = 0;
            // pasteOffset is the start of the source part, so pasteOffset plus a relative tick is
            // that item's absolute source position.
            if (0 < Clipboard.NumNote)
            {
                pasteOffset = Clipboard.GetNote(0).Parent.AbsBegin.Tick;
            }
            else if (Clipboard.HasCopyMidiController())
            {
                foreach (ControlParameterTypeEnum type in Enum.GetValues(typeof(ControlParameterTypeEnum)))
                {
                    if (type == ControlParameterTypeEnum.Velocity || type == ControlParameterTypeEnum.Mouth) continue;

                    VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(type);
                    if (0 < Clipboard.GetNumMidiPartController(cType))
                    {
                        pasteOffset = Clipboard.GetMidiPartController(cType, 0).Parent.AbsBegin.Tick;
                        break;
                    }
                }
            }

            using (var ts = new Transaction(Sequence, true))
            {
                if (0 < Clipboard.NumNote)              // ノートをペースト
                {
                    // Existing notes are deselected first, so afterwards only the pasted notes are
                    // selected.
                    SelectAllNotes(false);              // ペーストしたノートだけ選択するためいったん選択クリア

                    for (ulong i = 0; i < Clipboard.NumNote; i++)
                    {
                        var note = Clipboard.GetNote(i);
                        if (note is null) continue;

                        // Each note lands at the playhead plus its distance from the earliest
                        // copied item. Source part at 1920, notes at relative 480 and 960, and
                        // playhead 7680 give 7680 and 8160. PrepareNoteInsert may still move a
                        // note past a neighbour and stretch the part.
                        int notePosTick = (int)SongPosition + (pasteOffset + note.RelPosition.Tick - startPos);
                        if (!PrepareNoteInsert(pastePart, ref notePosTick, note.Duration.Tick))
                        {
                            ts.Result = false;
                            return;
                        }

                        // The duplicate's position is relative to the destination part, whose
                        // start may have moved in PrepareNoteInsert.
                        note = DuplicateNote(pastePart, new VSMRelTick(notePosTick - pastePart.AbsBegin.Tick), note);
                        if (note is null)
                        {
                            ts.Result = false;
                            return;
                        }
                        note.IsSelected = true;
                    }
                    
                    // Phonemes of the destination part are regenerated once, after all notes are
                    // in. This step is skipped when no manager can be created.
                    GetG2PAManager(pastePart)?.ResetPhonemes((IntPtr)pastePart);
                }

                if (Clipboard.HasCopyMidiController())  // コントロールパラメータをペースト
                {
                    foreach (ControlParameterTypeEnum type in Enum.GetValues(typeof(ControlParameterTypeEnum)))
                    {
                        switch (type)
                        {
                            case ControlParameterTypeEnum.Velocity:
                            case ControlParameterTypeEnum.Mouth:
                                continue;
                            default:
                                // Each type's existing breakpoints are deselected before its
                                // copies are added and selected.
                                SelectAllControlParameter(type, false);

                                VSMControllerType cType = Common.CtrlParamTypeToVSMControllerType(type);
                                ulong numCtrl = Clipboard.GetNumMidiPartController(cType);
                                if (numCtrl != 0)
                                {
                                    for (ulong i = 0; i < numCtrl; i++)
                                    {
                                        var ctrl = Clipboard.GetMidiPartController(cType, i);
                                        if (ctrl is not null)
                                        {
                                            // Controllers use the same offset rule as notes but
                                            // skip PrepareNoteInsert, so they may fall outside the
                                            // destination part's range.
                                            ctrl = pastePart.DuplicateController(new VSMRelTick((int)SongPosition + (pasteOffset + ctrl.RelPosition.Tick - startPos) - pastePart.AbsBegin.Tick), ctrl);
                                            if (ctrl is null)
                                            {
                                                ts.Result = false;
                                                return;
                                            }
                                            ctrl.Selected = true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // ペースト先パートをアクティブに変える
            if (!pastePart.Equals(ActivePart))
            {
                // The destination becomes the active part only when the paste finished; the early
                // returns on failure skip this step.
                ChangeActivePart(pastePart);
            }
        }
        #endregion
    }
}
